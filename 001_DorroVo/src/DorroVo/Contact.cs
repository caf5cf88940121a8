namespace DorroVo
{
    /// <summary>
    /// A contact read from or written to Outlook, Exchange or Office 365.
    /// </summary>
    public class Contact
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Company { get; set; }
        public string Fax { get; set; }
        public string Address { get; set; }
    }
}
