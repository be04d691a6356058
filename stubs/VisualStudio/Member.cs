// Part of the Visual Studio stand-in (see VisualStudioStandIn.cs): an EnvDTE object in memory.
namespace VisualStudio
{
    /// <summary>
    /// An object of EnvDTE's interfaces that answers the members it is given, by name, and no others.
    /// </summary>
    internal class Member : System.Runtime.Remoting.Proxies.RealProxy, System.Runtime.Remoting.IRemotingTypeInfo
    {
        private readonly Answers answers;

        private Member(Answers answers)
            : base(typeof(System.MarshalByRefObject))
        {
            this.answers = answers;
        }

        public string TypeName { get; set; }

        /// <summary>
        /// The transparent proxy that answers the given members, cast to the interface that its caller needs.
        /// </summary>
        public static object Of(Answers answers)
        {
            return new Member(answers).GetTransparentProxy();
        }

        public bool CanCastTo(System.Type fromType, object o)
        {
            return true;
        }

        public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage message)
        {
            var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)message;
            var name = call.MethodName.StartsWith("get_") ? call.MethodName.Substring(4) : call.MethodName;
            try
            {
                if (!answers.TryGetValue(name, out var answer))
                {
                    throw new System.NotImplementedException(name);
                }

                var value = answer(call.Args);
                if (((System.Reflection.MethodInfo)call.MethodBase).ReturnType == typeof(void))
                {
                    value = null;
                }

                return new System.Runtime.Remoting.Messaging.ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
            catch (System.Exception exception)
            {
                return new System.Runtime.Remoting.Messaging.ReturnMessage(exception, call);
            }
        }

        /// <summary>
        /// The members' answers, by name (a property's without "get_"), from the call's arguments.
        /// </summary>
        public class Answers : System.Collections.Generic.Dictionary<string, System.Func<object[], object>>
        {
        }
    }
}
