// Stand-in for the payment providers (Alipay, WeChat Pay) that the backend asks whether an order
// was paid: billing can't be had here. Every order placed with it stays unpaid, unless a test's own
// in-process call (PayNextOrder) has paid the next one; no request, setting or start can do that.
using System.Collections.Generic;

namespace StubServer
{
    public class PaymentProvider
    {
        readonly HashSet<string> _paid = new HashSet<string>();
        bool _payNext;

        /// <summary>For a test only: the next order placed is paid.</summary>
        public void PayNextOrder()
        {
            lock (_paid)
            {
                _payNext = true;
            }
        }

        /// <summary>An order the backend has placed with the provider.</summary>
        public void Placed(string orderNo)
        {
            lock (_paid)
            {
                if (_payNext)
                {
                    _paid.Add(orderNo);
                }
                _payNext = false;
            }
        }

        /// <summary>The provider's answer to the backend's query: whether the order was paid.</summary>
        public bool IsPaid(string orderNo)
        {
            lock (_paid)
            {
                return _paid.Contains(orderNo);
            }
        }
    }
}
