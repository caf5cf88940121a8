namespace Print2Fax.Models
{
    /// <summary>
    /// A fax number being checked; AddOneToNumber is set when the user agrees to prefix it.
    /// </summary>
    public class ValidateFaxNumberModel
    {
        public string FaxNumber { get; set; }

        public bool AddOneToNumber { get; set; }
    }
}
