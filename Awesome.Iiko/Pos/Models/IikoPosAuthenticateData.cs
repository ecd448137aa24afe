namespace Awesome.Iiko.Pos.Models
{
    /// <summary>
    /// Address and account of the POS integration API.
    /// </summary>
    public class IikoPosAuthenticateData
    {
        public string Server { get; set; }
        public int? Port { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
    }
}
