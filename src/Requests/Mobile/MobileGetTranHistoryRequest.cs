/*
 * Carries a range and date for transaction history; neither is marked required.
 */
using ApplicationCore.Common;
using System;

namespace WelreRix.Requests.Mobile
{
    public class MobileGetTranHistoryRequest:BaseRequest 
    {
        public int range { get; set; }

        public DateTime date { get; set; }
    }
}
