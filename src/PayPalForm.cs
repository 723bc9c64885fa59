namespace PhotoCenter
{
    /// <summary>
    /// Named by a using static in MainWindow.2.xaml.cs, which calls none of its members.
    /// </summary>
    public static class PayPalForm
    {
    }
}
