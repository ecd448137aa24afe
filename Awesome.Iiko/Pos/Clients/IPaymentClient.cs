using System;
using Awesome.Iiko.Pos.Models;

namespace Awesome.Iiko.Pos.Clients
{
    public interface IPaymentClient
    {
        /// <summary>
        /// Лимит оплаты заказа из кошелька; null, если POS сервер не ответил.
        /// </summary>
        PaymentLimit GetPaymentLimit(Guid orderId, Guid walletId);
    }
}
