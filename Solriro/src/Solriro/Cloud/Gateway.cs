/*
 * Gateway id, sent as the cloud command Id, plus an enabled flag.
 */
namespace Solriro.Cloud
{
    public class Gateway
    {
        public bool Enabled { get; set; }
        public string Id { get; set; }
    }
}
