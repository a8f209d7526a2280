// Stand-in for the control library's bindable-property marker (TS.ControlLibV2.Commands.BindablePropertyAttribute).
using System;

namespace TS.ControlLibV2.Commands
{
    [AttributeUsage(AttributeTargets.Property)]
    public class BindablePropertyAttribute : Attribute
    {
        public object DefaultValue { get; set; }
    }
}
