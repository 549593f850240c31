// Stand-in for System.Windows.MessageBox. Show blocks until the box is answered, as on the phone;
// the one who stands for the user (the host, or a test) answers through MessageBox.Answer.
namespace System.Windows
{
    public enum MessageBoxButton { OK = 0, OKCancel = 1 }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2 }

    public static class MessageBox
    {
        /// <summary>Answers a shown box: given its text, caption and buttons, returns the button pressed.</summary>
        public static Func<string, string, MessageBoxButton, MessageBoxResult> Answer { get; set; }

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            if (Answer == null) throw new InvalidOperationException("No one is there to answer the message box: " + messageBoxText);
            return Answer(messageBoxText, caption, button);
        }
    }

    public struct FontWeight
    {
        internal int Weight;
    }

    public static class FontWeights
    {
        public static FontWeight Normal { get { return new FontWeight { Weight = 400 }; } }
        public static FontWeight SemiBold { get { return new FontWeight { Weight = 600 }; } }
        public static FontWeight Bold { get { return new FontWeight { Weight = 700 }; } }
    }
}

namespace System.Device.Location
{
    /// <summary>Only named in a using line of the project: the namespace is present, empty.</summary>
    internal static class NamespacePresence { }
}
