/*
 * Outcome of one payment attempt: account type, success flag, messages, order number and amount.
 * All setters are internal, so only this assembly fills it in.
 */
using EasyPay.Enums;

namespace EasyPay.Model
{
    public class PayResult
    {
        public UserAccountType UserAccountType { get; internal set; }
        public bool IsSuccess { get; internal set; }
        public string ErrorMsg { get; internal set; }
        public string SuccessMessage { get; internal set; }
        public string PurchaseOrder { get; internal set; }
        private double payAmount;
        public double PayAmount
        {
            get { return payAmount; }
            internal set { this.payAmount = value; }
        }
    }
}
