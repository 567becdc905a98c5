namespace OnlineService.Models
{
    public class User
    {
        public string Email { get; set; }
    }

    public class Subscription
    {
        public long? TotalSpace { get; set; }

        public long? UsedSpace { get; set; }

        /// <summary>
        /// Whether the account holds a paid plan.
        /// </summary>
        public bool IsPaid { get; set; }
    }
}
