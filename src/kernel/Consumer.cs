using Services;

namespace kernel
{
    /// <summary>
    /// An API consumer (row of Consumer): an application allowed to use the platform, with its key and domain.
    /// </summary>
    public class Consumer
    {
        const string Columns = "consumer_id, consumer_key, app_name, domain_name";

        public int ConsumerId { get; set; }
        public string ConsumerKey { get; set; }
        public string AppName { get; set; }
        public string DomainName { get; set; }

        public Consumer()
        {
        }

        public Consumer(string consumerKey)
        {
            LoadFromKey(consumerKey);
        }

        /// <summary>Loads the consumer of that id; a non-empty app name or key must match too.</summary>
        public void Load(int consumerId, string appName, string consumerKey)
        {
            Fill(Db.First<Consumer>("select " + Columns + " from Consumer where consumer_id = @consumerId and (@appName = '' or app_name = @appName) "
                + "and (@consumerKey = '' or consumer_key = @consumerKey)", new { consumerId, appName = appName ?? string.Empty, consumerKey = consumerKey ?? string.Empty }));
        }

        public void LoadFromKey(string consumerKey)
        {
            Fill(Db.First<Consumer>("select " + Columns + " from Consumer where consumer_key = @consumerKey", new { consumerKey }));
        }

        public void LoadFromAppname(string appName)
        {
            Fill(Db.First<Consumer>("select " + Columns + " from Consumer where app_name = @appName order by consumer_id limit 1", new { appName }));
        }

        void Fill(Consumer row)
        {
            if (row != null)
            {
                ConsumerId = row.ConsumerId;
                ConsumerKey = row.ConsumerKey;
                AppName = row.AppName;
                DomainName = row.DomainName;
            }
        }

        /// <summary>
        /// Registers a member through this consumer (ServicesConsumer.AutoRegisterMember with the login as external id):
        /// returns the member's id, creating the member when needed; 0 without a loaded consumer.
        /// </summary>
        public int AutoRegisterMember(string login, string email, string firstName, string lastName, string password)
        {
            return ConsumerId > 0 ? ServicesConsumer.AutoRegisterMember(login, email, firstName, lastName, password, ConsumerId) : 0;
        }
    }
}
