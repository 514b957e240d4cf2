// Stands in for the Task-based operation support missing from Mono's System.ServiceModel: lets
// app.config attach TaskOperationBehavior to configured endpoints.
using System;
using System.ServiceModel.Configuration;

namespace WcfTaskSupport
{
    /// <summary>
    /// The configuration element of <see cref="TaskOperationBehavior"/>, registered under
    /// &lt;extensions&gt;&lt;behaviorExtensions&gt; and used in an &lt;endpointBehaviors&gt; behavior.
    /// </summary>
    public class TaskOperationBehaviorElement : BehaviorExtensionElement
    {
        public override Type BehaviorType => typeof(TaskOperationBehavior);

        protected override object CreateBehavior() => new TaskOperationBehavior();
    }
}
