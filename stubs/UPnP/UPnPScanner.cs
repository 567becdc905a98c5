// Stand-in for the UPnP scan of the local network: the devices found are the lines of UPnPDevices.txt in
// the data folder, one device a line as "share name|path|machine name|ip"; nothing is sent over the network.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using BackItUp.NLogger;
using BIUCore;

namespace BackItUp.Infrastructure.UPnP
{
    public class UPnPDeviceInfo
    {
        public string ShareName { get; set; }

        public string Path { get; set; }

        public string MachineName { get; set; }

        public string Ip { get; set; }
    }

    public sealed class UPnPScanner
    {
        public const string DeviceListFileName = "UPnPDevices.txt";

        private static readonly UPnPScanner instance = new UPnPScanner();

        private readonly object sync = new object();
        private readonly Collection<UPnPDeviceInfo> collectionUPnPDevices = new Collection<UPnPDeviceInfo>();

        // The number of the scan in progress, 0 when none runs; results of an earlier scan are dropped.
        private int runningScan;
        private int lastScan;

        public delegate void UPnPDeviceFoundHandler(int nDeviceCount);

        public delegate void UPnPScanFinishHandler();

        public event UPnPDeviceFoundHandler UPnPDeviceFound;

        public event UPnPScanFinishHandler UPnPScanFinish;

        private UPnPScanner()
        {
        }

        public static UPnPScanner Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The devices of the current scan. It changes on the thread that started the scan.
        /// </summary>
        public Collection<UPnPDeviceInfo> CollectionUPnPDevices
        {
            get { return this.collectionUPnPDevices; }
        }

        /// <summary>
        /// Starts a scan in the background. Each device found raises UPnPDeviceFound(1), and the end
        /// raises UPnPScanFinish, both on the starting thread's synchronization context when it has one.
        /// </summary>
        public void StartUPnPScanning()
        {
            int scan;
            lock (this.sync)
            {
                scan = ++this.lastScan;
                this.runningScan = scan;
                this.collectionUPnPDevices.Clear();
            }

            SynchronizationContext context = SynchronizationContext.Current;
            ThreadPool.QueueUserWorkItem(state => this.Scan(scan, context));
        }

        /// <summary>
        /// Ends the running scan, if any, with UPnPScanFinish.
        /// </summary>
        public void StopUPnPScanning()
        {
            lock (this.sync)
            {
                if (this.runningScan == 0)
                {
                    return;
                }

                this.runningScan = 0;
            }

            this.OnScanFinish();
        }

        private void Scan(int scan, SynchronizationContext context)
        {
            try
            {
                string file = Path.Combine(AppDataFolder.Current, DeviceListFileName);
                if (File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        string[] fields = line.Split('|');
                        if (fields.Length < 2 || string.IsNullOrWhiteSpace(fields[1]))
                        {
                            continue;
                        }

                        UPnPDeviceInfo device = new UPnPDeviceInfo
                        {
                            ShareName = fields[0].Trim(),
                            Path = fields[1].Trim(),
                            MachineName = fields.Length > 2 ? fields[2].Trim() : string.Empty,
                            Ip = fields.Length > 3 ? fields[3].Trim() : string.Empty
                        };
                        Post(context, () =>
                        {
                            lock (this.sync)
                            {
                                if (this.runningScan != scan)
                                {
                                    return;
                                }

                                this.collectionUPnPDevices.Add(device);
                            }

                            UPnPDeviceFoundHandler handler = this.UPnPDeviceFound;
                            if (handler != null)
                            {
                                handler(1);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.UILogger.Error("UPnP device list could not be read", ex);
            }

            Post(context, () =>
            {
                lock (this.sync)
                {
                    if (this.runningScan != scan)
                    {
                        return;
                    }

                    this.runningScan = 0;
                }

                this.OnScanFinish();
            });
        }

        private void OnScanFinish()
        {
            UPnPScanFinishHandler handler = this.UPnPScanFinish;
            if (handler != null)
            {
                handler();
            }
        }

        private static void Post(SynchronizationContext context, Action action)
        {
            if (context != null)
            {
                context.Post(state => action(), null);
            }
            else
            {
                action();
            }
        }
    }
}
