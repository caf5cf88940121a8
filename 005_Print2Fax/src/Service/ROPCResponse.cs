namespace Print2Fax.Service
{
    /// <summary>
    /// The token endpoint's JSON answer to the password grant.
    /// </summary>
    public class ROPCResponse
    {
        public string access_token { get; set; }

        public int expires_in { get; set; }
    }
}
