using System;
using CommunityToolkit.Mvvm.Messaging;

namespace Studio2.Scripts.Managers
{
    /// <summary>
    /// Messaging helper based on MVVM Community Toolkit
    /// </summary>
    public static class Messenger
    {
        /// <summary>
        /// Lazy delays reading StrongReferenceMessenger.Default until the first call. That
        /// messenger keeps recipients alive until they unregister.
        /// </summary>
        private static readonly Lazy<IMessenger> s_messenger = new Lazy<IMessenger>(() => StrongReferenceMessenger.Default);

        /// <summary>
        /// Registers for messages of specific message type <see cref="TMessage"/> via a lambda expression.
        /// </summary>
        /// <typeparam name="TMessage">The type of message to register for.</typeparam>
        /// <param name="recipient">The recipient that is registering to receive <see cref="TMessage"/> messages.</param>
        /// <param name="handler">The lambda expression to use as the handler.</param>
        public static void Register<TMessage>(object recipient, Action<TMessage> handler) where TMessage : class
        {
            // Wraps the handler so it receives only the message, not the recipient. Registering
            // the same recipient twice for one message type throws.
            s_messenger.Value.Register<TMessage>(recipient, (_, message) => handler(message));
        }

        /// <summary>
        /// Unregisters all messages currently registered for <see cref="TMessage"/>.
        /// </summary>
        /// <typeparam name="TMessage">The type of message to unregister for.</typeparam>
        /// <param name="recipient">The recipient whose subscription to unregister.</param>
        public static void Unregister<TMessage>(object recipient) where TMessage : class
        {
            // Removes only this recipient's handler for TMessage. Other message types stay
            // registered.
            s_messenger.Value.Unregister<TMessage>(recipient);
        }

        /// <summary>
        /// Sends a specified message instance.
        /// </summary>
        /// <typeparam name="TMessage">The type of message to send.</typeparam>
        /// <param name="message">The message to send.</param>
        public static void Send<TMessage>(TMessage message) where TMessage : class
        {
            s_messenger.Value.Send(message);
        }
    }
}
