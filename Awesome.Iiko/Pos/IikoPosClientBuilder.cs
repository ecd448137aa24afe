/*
 * Keeps a logger and POS connection data from chained setters and makes a new PaymentClient from
 * them on each GetPaymentClient call; without authenticate data that call throws, as the client
 * reads its server and port.
 */
using Awesome.Iiko.Pos.Clients;
using Awesome.Iiko.Pos.Models;
using Serilog;

namespace Awesome.Iiko.Pos
{
    public class IikoPosClientBuilder
    {
        private ILogger _logger;
        private IikoPosAuthenticateData _authenticateData;

        public IikoPosClientBuilder SetLogger(ILogger logger)
        {
            _logger = logger;
            return this;
        }

        public IikoPosClientBuilder SetAuthenticateData(IikoPosAuthenticateData authenticateData)
        {
            _authenticateData = authenticateData;
            return this;
        }

        public IPaymentClient GetPaymentClient() => new PaymentClient(_logger, _authenticateData);
    }
}
