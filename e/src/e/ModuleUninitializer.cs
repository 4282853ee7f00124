/*
 * Provides exceptions for a module that fails to load, and a process-wide stack of cleanup
 * handlers that run when the AppDomain unloads or the process exits. The static constructor
 * creates the lock and then the single instance. That instance subscribes SingletonDomainUnload to
 * both events. AddHandler pushes handlers under the shared lock, and on unload they run newest
 * first because a Stack enumerates from its top. ModuleLoadExceptionHandlerException carries the
 * primary exception as InnerException and a second exception raised while handling it, and keeps
 * both through serialization and ToString.
 */
using System;
using System.Collections;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security;

namespace e
{
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        public const String Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
          
        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context) {}
        public ModuleLoadException(String message, Exception innerException) : base(message, innerException) {}
        public ModuleLoadException(String message) : base(message) {}
    }
    
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// Placeholders are {0} the exception type, {1} the message, {2} the primary exception text
        /// and {3} the nested exception text.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        private Exception m_NestedException;
        
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the one written in GetObjectData, or the nested exception is lost
            // on deserialization.
            NestedException = (Exception) info.GetValue("NestedException", typeof(Exception));
        }
        
        public ModuleLoadExceptionHandlerException(String message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            NestedException = nestedException;
        }
        
        public Exception NestedException
        {
            get{return m_NestedException;}
            set{m_NestedException = value;}
        }
        
        public override String ToString()
        {
            String innerExceptionText, nestedExceptionText;
                
            // Null exceptions become empty text, so both marker sections still appear in the
            // output.
            if(InnerException != null)
                innerExceptionText = InnerException.ToString();
            else
                innerExceptionText = String.Empty;
                
            if(NestedException != null)
                nestedExceptionText = NestedException.ToString();
            else
                nestedExceptionText = String.Empty;
            
            return
(String.Format( ModuleLoadExceptionHandlerException.formatString,
                GetType(),
                Message ?? String.Empty,
                innerExceptionText ?? String.Empty,
                nestedExceptionText ?? String.Empty));
        }
        
        [System.Security.SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData( info, context );

            // Stored with declared type Exception so the cast in the deserialization constructor
            // succeeds.
            info.AddValue("NestedException", NestedException, typeof(Exception));
        }
    }

	internal class ModuleUninitializer : Stack
	{
		private static Object _lock;

		internal static ModuleUninitializer _ModuleUninitializer;

		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			//
			// Synchronize on a separate lock object, to avoid holding the Stack sync object while calling into arbitrary code,
			// which may in turn lead to a dead-lock
			//
			lock(_lock)
			{
				// Prepares the delegate's code ahead of time so it can run inside a constrained
				// execution region during unload.
				RuntimeHelpers.PrepareDelegate( handler );
				
				Push( handler );
			}
		}

		[SecurityCritical]
		static ModuleUninitializer()
		{
			// The lock is created before the instance, so it already exists when anything reaches
			// AddHandler on the singleton.
			_lock = new Object();
			_ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			// One delegate serves both events, so the same stack runs whichever event fires.
			EventHandler handler = new EventHandler(SingletonDomainUnload);

			AppDomain.CurrentDomain.DomainUnload += handler;
			AppDomain.CurrentDomain.ProcessExit += handler;
		}

		[PrePrepareMethod]
		[SecurityCritical]
		private void SingletonDomainUnload(Object source, EventArgs arguments)
		{
			// Holding the same lock makes a concurrent AddHandler wait until every handler has
			// run.
			lock(_lock)
			{
				foreach (EventHandler handler in this)
				{
					handler (source, arguments);
				}
			}
		}
	}
}
