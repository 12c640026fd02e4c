namespace ZalraNo.Connection
{
    /// <summary>
    /// Event handler for percentage events(in interaction with meter)
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="pa"></param>
    public delegate void PercentEventHandler(object sender, PercentEventArgs pa);
}
