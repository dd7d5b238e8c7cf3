// Stand-in for Visual Studio (devenv): a transparent proxy that plays one of the IDE's automation
// objects, answering only the members that the add-in calls.
namespace Devenv
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;

    /// <summary>The members an automation object answers, by name (get_X for a property,
    /// get_Item for an indexer).</summary>
    public class Answers : Dictionary<string, Func<object[], object>>
    {
    }

    public class Fake : RealProxy, IRemotingTypeInfo
    {
        private readonly Type[] m_types;
        private readonly Answers m_answers;

        private Fake(Type[] types, Answers answers)
            : base(types[0])
        {
            m_types = types;
            m_answers = answers;
        }

        /// <summary>An object of type T (and of the other types, for casts) that answers with
        /// answers.</summary>
        public static T Of<T>(Answers answers, params Type[] more)
        {
            return (T)new Fake(new[] { typeof(T) }.Concat(more).ToArray(), answers).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            Func<object[], object> answer;
            if (!m_answers.TryGetValue(call.MethodName, out answer))
                return new ReturnMessage(new NotImplementedException("The devenv stand-in does not answer " + m_types[0].Name + "." + call.MethodName), call);
            try
            {
                object result = answer(args);
                if (((System.Reflection.MethodInfo)call.MethodBase).ReturnType == typeof(void))
                    result = null;
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (Exception x)
            {
                return new ReturnMessage(x, call);
            }
        }

        public string TypeName
        {
            get { return m_types[0].FullName; }
            set { }
        }

        public bool CanCastTo(Type fromType, object o)
        {
            return m_types.Any(t => fromType.IsAssignableFrom(t));
        }
    }
}
