namespace Print2Fax.Interface
{
    /// <summary>
    /// The About box's labels (AboutModel).
    /// </summary>
    public interface IAboutModel
    {
    }
}
