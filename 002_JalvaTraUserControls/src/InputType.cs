namespace JalvaTra.UserControls
{
    /// <summary>
    /// What UpDownTextBox accepts: numbers only, or any text.
    /// </summary>
    public enum InputType
    {
        Numeric,
        Text
    }
}
