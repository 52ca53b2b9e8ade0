namespace SwrveUnity.Messaging
{
    /// <summary>
    /// Conversation callbacks take no format argument, unlike ISwrveMessageListener's.
    /// </summary>
    public interface ISwrveConversationListener
    {
        void OnShow();
        void OnDismiss();
    }

    /// Interface definition for a callback to be invoked when messages are shown or dismissed.
    public interface ISwrveMessageListener
    {
        void OnShow(SwrveMessageFormat format);
        void OnShowing(SwrveMessageFormat format);
        void OnDismiss(SwrveMessageFormat format);
    }

    /// Interface definition for a callback to be invoked when triggered messages are shown or dismissed.
    public interface ISwrveTriggeredMessageListener
    {
        void OnMessageTriggered(SwrveMessage message);
        /// <summary>
        /// Unlike the other members, this is an instruction to dismiss, not a notification.
        /// </summary>
        void DismissCurrentMessage();
    }

    /// Interface definition for a callback to be invoked when the install button is pressed from a message.
    /// The Application should return 'true' to signify that the install button action has been handled and the
    /// <a href="http://docs.swrve.com/developer-documentation/creating-swrve-campaigns/in-app-message-actions">
    /// substitute app store URL</a> will not be used. Returning false or not returning an answer at all will result 
    /// in the URL being opened.
    public interface ISwrveInstallButtonListener
    {
        bool OnAction(string appStoreUrl);
    }

    /// Interface definition for a callback to be invoked when a custom button action is executed from a message. 
    public interface ISwrveCustomButtonListener
    {
        /// <summary>
        /// Has no return value, unlike ISwrveInstallButtonListener.OnAction.
        /// </summary>
        void OnAction(string customAction);
    }
}
