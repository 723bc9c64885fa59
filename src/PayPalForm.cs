namespace PhotoCenter
{
    /// <summary>
    /// Named by a using static in MainWindow.ImageDataAndCustomer.cs, which calls none of its members.
    /// </summary>
    public static class PayPalForm
    {
    }
}
