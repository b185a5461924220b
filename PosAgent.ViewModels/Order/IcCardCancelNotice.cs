namespace PosAgent.ViewModels.Order
{
    /// <summary>
    /// IC card payment cancellation notice constants
    /// </summary>
    public static class IcCardCancelNotice
    {
        /// <summary>
        /// Notice title for pre-confirmation dialog
        /// </summary>
        public const string NOTICE_TITLE = "IC Card Payment Notice";
        
        /// <summary>
        /// Notice message for pre-confirmation dialog
        /// </summary>
        public const string NOTICE_MESSAGE = "IC card payments cannot be automatically cancelled.\nCash refund to customer is required.";
        
        /// <summary>
        /// Completion dialog title after cancellation
        /// </summary>
        public const string COMPLETED_TITLE = "IC card payment has been cancelled.";
        
        /// <summary>
        /// Completion dialog message after cancellation
        /// </summary>
        public const string COMPLETED_MESSAGE = "Please provide cash refund to the customer.\nCancellation receipt will be printed.";
    }
}
