// Stand-in for the platform's domain assembly, which can't be had: only what the module calls.
using System;

namespace Brimerel.MIP.Platform.Domain
{
    public interface IProtocolStep
    {
        Guid Id { get; }

        StepType Type { get; }
    }

    /// <summary>
    /// A step of any kind; each kind gives its own type.
    /// </summary>
    public abstract class Step : IProtocolStep
    {
        public Guid Id { get; set; }

        public abstract StepType Type { get; }
    }

    /// <summary>
    /// A step of a protocol. OrderNumber is the step's place among its siblings; a step inside a
    /// loop has that loop as its ParentStep.
    /// </summary>
    public abstract class ProtocolStep : Step
    {
        public string Name { get; set; }

        public int OrderNumber { get; set; }

        public ProtocolStep ParentStep { get; set; }

        /// <summary>
        /// The nearest enclosing step of the given type, or only the parent when not recursive.
        /// </summary>
        public ProtocolStep GetAncestor(StepType type, bool recursive)
        {
            for (ProtocolStep parent = ParentStep; parent != null; parent = recursive ? parent.ParentStep : null)
            {
                if (parent.Type == type)
                {
                    return parent;
                }
            }

            return null;
        }

        public bool IsInsideKineticLoop()
        {
            return GetAncestor(StepType.KineticLoop, true) != null;
        }

        public bool IsInsideWellLoop()
        {
            return GetAncestor(StepType.WellLoop, true) != null;
        }

        public bool IsMeasurementStep()
        {
            return Type.IsMeasurementStepType();
        }
    }
}
