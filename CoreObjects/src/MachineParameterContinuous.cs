/*
 * Float parameter whose shown value is the stored value raised to exponent, plus offset, times
 * multiplier, followed by a unit label. It binds to its composition node on load or save, so later
 * changes are written back into that node.
 */
namespace Wavelet_Tracker
{
    public class MachineParameterContinuous : MachineParameter
    {
        public float multiplier = 100f;
        public float offset = 0f;
        public string label = "%";
        public double exponent = 1.0f;

        public MachineParameterContinuous(string name, int groupID, float val)
            : base(name, groupID, ParameterType.Continuous, val)
        {
        }

        public override string paramStr()
        {
            return App.sigFigs(calcEndValue()) + " " + label;
        }

        public float calcEndValue()
        {
            // parameterValue must hold a boxed float for this cast. With the defaults, 0.5 becomes
            // 0.5^1 = 0.5, plus 0 = 0.5, times 100 = 50, shown as a percentage.
            float value = (float)parameterValue;
            value = (float)System.Math.Pow(value, exponent);
            value += offset;
            value *= multiplier;
            return value;
        }

        public override void doParameterChangeImpl(MachineParameterChange mpc)
        {
            // The unboxing cast succeeds only for a boxed float; any other value is ignored and
            // the parameter keeps its old value.
            try { parameterValue = (float)mpc.newValue;}catch (System.Exception){}
        }

        public override MachineParameterChange interpretCommand(CompositionNode command, string trackName, PlayingPattern playingPatt)
        {
            try
            {
                return new MachineParameterChange(this, (float)command.getAttribute("Value"), trackName, playingPatt);
            }
            catch (System.Exception)
            {
                try
                {
                    return new MachineParameterChange(this, (float)command.getAttribute("Value"), trackName, playingPatt);
                }
                catch (System.Exception)
                {
                    // If the stored value is a boxed double, it is narrowed and written back as a
                    // float so later reads of this command succeed.
                    command.setAttribute("Value", (float)(double)command.getAttribute("Value"));
                    return new MachineParameterChange(this, (float)command.getAttribute("Value"), trackName, playingPatt);
                }
            }

        }

        public override void fromCompositionNode(CompositionNode node)
        {
            try
            {
                if (node.getAttribute("Value") != null)
                {
                    parameterNode = node;
                    // Convert.ToSingle accepts any convertible numeric or string value. The node
                    // is bound only when it has a Value, so later changes are written back into
                    // it.
                    parameterValue = System.Convert.ToSingle(node.getAttribute("Value"));
                }
                else
                {
                }
            }
            catch (System.Exception)
            {
                // When conversion fails, the current value overwrites the node's unreadable one.
                node.setAttribute("Value", parameterValue);
            }
        }

        public override CompositionNode toCompositionNode()
        {
            CompositionNode node = new CompositionNode("Parameter");
            node.setAttribute("Name", parameterName);
            node.setAttribute("Type", parameterType);
            node.setAttribute("Value", parameterValue);
            // The new node is bound, so later changes are copied into it.
            parameterNode = node;
            return node;
        }
    }
}
