/*
 * Tests cloud sign-in from the provider's login page through to a backup plan that runs into the
 * signed-in account. SignInOnPage posts credentials to the page served by SignInPageServer and
 * reads the code from the redirect. MyCloud.SetToken exchanges that code, which binds the account,
 * raises Notify and registers the account with the shared CloudManager.Instance.
 * CloudManager.Instance is shared by every test, so list handlers are attached only around the
 * call under test, and each test uses a fresh random email so no lookup can match another test's
 * account.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using BackItUp.OnlineService;
using BackItUp.OnlineService.Common;
using BackItUp.OnlineService.Util;
using BIUCore.Cloud;
using BIUCore.Error;
using BIUCore.Manager;
using BIUCore.Models;
using Xunit;

namespace BIUCore.Tests
{
    public class CloudTests
    {
        /// <summary>
        /// Base folder for the cloud plan run; that test makes its own GUID-named subfolder under
        /// it.
        /// </summary>
        private readonly string dataFolder = AppDataFolder.Current;

        private static string NewEmail()
        {
            // The GUID in "N" format has no dashes, so each call yields a new address and
            // CloudManager lookups by email cannot hit an account left by another test.
            return "u" + Guid.NewGuid().ToString("N") + "@example.com";
        }

        /// <summary>
        /// Signs in on the provider's page as the sign-in window's browser does, and gives the
        /// code the page sends to the window's listener.
        /// </summary>
        private static string SignInOnPage(string provider, string email)
        {
            // The redirect URI given to the page is where the window's listener would wait; the
            // page sends the code back to it in the query string.
            Uri login = SignInPageServer.Instance.GetLoginUri(provider, "http://localhost:9999/");
            // Redirects are turned off so the 302 and its Location header stay visible instead of
            // being followed to a port nothing is listening on.
            using (HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                HttpResponseMessage response = client.PostAsync(login, new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "email", email },
                    { "password", "secret" }
                })).Result;
                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                Assert.StartsWith("http://localhost:9999/", response.Headers.Location.AbsoluteUri);
                // Takes the first code parameter up to the next '&': for a query
                // "?code=abc&state=x" this yields "abc". If no code is present, the group is empty
                // and so is the result.
                return Regex.Match(response.Headers.Location.Query, "code=([^&]*)").Groups[1].Value;
            }
        }

        /// <summary>
        /// Binds a fresh MyCloud in one step; the provider's enum name is the provider string the
        /// login page expects.
        /// </summary>
        private static MyCloud SignIn(CloudStorageProvider provider, string email)
        {
            MyCloud cloud = new MyCloud(provider, string.Empty);
            cloud.SetToken(string.Empty, SignInOnPage(provider.ToString(), email));
            return cloud;
        }

        [Fact]
        public void SignInOnTheProvidersPageBindsTheCloudAndListsTheAccount()
        {
            string email = NewEmail();
            // The cloud is created unbound with an empty string, and both listeners are attached
            // before SetToken so the bind's events are caught.
            MyCloud cloud = new MyCloud(CloudStorageProvider.GoogleDrive, string.Empty);
            List<CloudNotifyEventArgs> notified = new List<CloudNotifyEventArgs>();
            cloud.Notify += (sender, e) => notified.Add(e);
            List<CloudManagerListChangedEventArgs> changes = new List<CloudManagerListChangedEventArgs>();
            // The handler is kept in a variable so this exact delegate can be removed from the
            // singleton afterwards; otherwise it would keep recording changes made by later tests.
            EventHandler<CloudManagerListChangedEventArgs> handler = (sender, e) => changes.Add(e);
            CloudManager.Instance.CloudListChanged += handler;

            // SetToken does the whole exchange before it returns: the assertions below expect the
            // Notify event and the list change to have been raised already.
            cloud.SetToken(string.Empty, SignInOnPage("GoogleDrive", email));
            CloudManager.Instance.CloudListChanged -= handler;

            CloudNotifyEventArgs bind = Assert.Single(notified);
            Assert.Equal(CloudOperationType.BindCloud, bind.OptType);
            Assert.True(bind.EvtArgs.IsSucceeded);
            Assert.True(cloud.IsLogedIn());
            Assert.Equal(email, cloud.GetEmail());
            // The lookup still finds the account when the email is uppercased, so the match
            // ignores case. The object found is the same MyCloud that signed in, not a copy.
            Assert.Same(cloud, CloudManager.Instance.FindCloudByEmail(OnlineTarget.GoogleDrive, email.ToUpperInvariant()));
            // The same email under a different target gives null: lookups match on target as well
            // as on email.
            Assert.Null(CloudManager.Instance.FindCloudByEmail(OnlineTarget.OneDrive, email));
            CloudManagerListChangedEventArgs change = Assert.Single(changes);
            Assert.Equal(CloudManagerListChangedEventArgs.ListChangedType.OnlineUserSignIn, change.Type);
            Assert.Equal(CloudStorageProvider.GoogleDrive, change.Provider);
            Assert.Equal(email, change.Email);
        }

        /// <summary>
        /// The account leaves the list, and its change of sign-in state reaches the readers of
        /// CloudListChanged (the type step returns to local copy on it).
        /// </summary>
        [Fact]
        public void SigningOutTakesTheAccountOffTheListAndTellsItsSignInChanged()
        {
            string email = NewEmail();
            MyCloud cloud = SignIn(CloudStorageProvider.OneDrive, email);
            List<CloudManagerListChangedEventArgs> changes = new List<CloudManagerListChangedEventArgs>();
            EventHandler<CloudManagerListChangedEventArgs> handler = (sender, e) => changes.Add(e);
            CloudManager.Instance.CloudListChanged += handler;

            cloud.SignOut();
            CloudManager.Instance.CloudListChanged -= handler;

            Assert.False(cloud.IsLogedIn());
            Assert.Null(CloudManager.Instance.FindCloudByEmail(OnlineTarget.SkyDrive, email));
            Assert.DoesNotContain(CloudManager.Instance.CloudList, item => item.GetEmail() == email);
            // Order is checked: Removed is raised first, then OnlineUserSignIn for the change of
            // sign-in state. Both carry this account's email and provider.
            Assert.Equal(new[] { CloudManagerListChangedEventArgs.ListChangedType.Removed, CloudManagerListChangedEventArgs.ListChangedType.OnlineUserSignIn }, changes.Select(change => change.Type));
            Assert.All(changes, change => Assert.Equal(email, change.Email));
            Assert.All(changes, change => Assert.Equal(CloudStorageProvider.OneDrive, change.Provider));
        }

        [Fact]
        public void SigningInAgainKeepsOneEntryForTheAccount()
        {
            string email = NewEmail();
            SignIn(CloudStorageProvider.GoogleDrive, email);
            // A second, separate MyCloud signs in to the same account.
            MyCloud again = SignIn(CloudStorageProvider.GoogleDrive, email);

            // Assert.Single fails if two entries share the email. Assert.Same shows that the entry
            // kept is the newer object, so a repeat sign-in replaces the old entry instead of
            // adding one.
            Assert.Same(again, Assert.Single(CloudManager.Instance.CloudList, item => item.GetEmail() == email));
        }

        /// <summary>
        /// The sign-in window hands the redirect's code over twice (from its listener and from its
        /// browser): the second exchange fails and leaves the account signed in.
        /// </summary>
        [Fact]
        public void ACodeHandedOverTwiceLeavesTheAccountSignedIn()
        {
            string email = NewEmail();
            // The code is fetched once and reused for both SetToken calls, as the window does when
            // it hands the code over twice.
            string code = SignInOnPage("GoogleDrive", email);
            MyCloud cloud = new MyCloud(CloudStorageProvider.GoogleDrive, string.Empty);
            List<CloudNotifyEventArgs> notified = new List<CloudNotifyEventArgs>();
            cloud.Notify += (sender, e) => notified.Add(e);

            cloud.SetToken(string.Empty, code);
            // The second exchange reuses a code already spent. Notify reports true and then false,
            // and the account stays bound from the first exchange.
            cloud.SetToken(string.Empty, code);

            Assert.True(cloud.IsLogedIn());
            Assert.Equal(email, cloud.GetEmail());
            Assert.Same(cloud, CloudManager.Instance.FindCloudByEmail(OnlineTarget.GoogleDrive, email));
            Assert.Equal(new[] { true, false }, notified.Select(e => e.EvtArgs.IsSucceeded));
        }

        /// <summary>
        /// A plan as the online storage step leaves it: its account the signed-in one, its target
        /// the local path the target page kept, which counts as the account's root.
        /// </summary>
        [Fact]
        public void ACloudPlanRunsIntoItsAccountsFolder()
        {
            string email = NewEmail();
            MyCloud cloud = SignIn(CloudStorageProvider.OneDrive, email);
            // Each run gets a GUID-named folder under the data folder, holding both the source
            // tree and the manager's state.
            string folder = Path.Combine(dataFolder, "run-" + Guid.NewGuid().ToString("N"));
            string source = Path.Combine(folder, "docs");
            Directory.CreateDirectory(source);
            // 1000 zero bytes; the same count must show in the account's UsedSpace after the run.
            File.WriteAllBytes(Path.Combine(source, "a.bin"), new byte[1000]);
            // This test uses its own RestorePointManager and UIJobManager on the run folder, not
            // the ones DataManager holds, which CoreTests resets.
            RestorePointManager restorePoints = new RestorePointManager(folder);
            UIJobManager manager = new UIJobManager(folder, restorePoints);
            BackupJob job = (BackupJob)Job.CreateNewJob(JobType.Backup);
            job.JobName = "Docs";
            job.SourceList.Add(new BackupSource { SourcePath = source, SourceFilter = MediaType.AllFiles });
            // With JobTarget.Online, the run writes under the account folder for OnlineUserEmail,
            // not under this path.
            job.TargetPath = @"D:\Ellemex BackItUp";
            job.JobTarget = JobTarget.Online;
            job.Option.OnlineUserEmail = cloud.GetEmail();
            job.ExtendJobTarget.OnlineTarget = OnlineTarget.OneDrive;
            manager.AddBackupJob(job);

            manager.ForceStart(job);
            // This test's manager is passed in, so WaitForEnd polls its RunningJob instead of
            // DataManager's.
            CoreTests.WaitForEnd(job, manager);

            Assert.Equal(ErrorCode.Common_None, job.Error.ErrorCode);
            // Expected layout: account folder, then the job name, then the source folder's name,
            // then the file.
            Assert.True(File.Exists(Path.Combine(CloudStandIn.Instance.GetAccountFolder("OneDrive", email), "Docs", "docs", "a.bin")));
            Assert.Equal(1000, cloud.UsedSpace);
            Assert.Single(restorePoints.GetRestorePoints(job));
        }
    }
}
