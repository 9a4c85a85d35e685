/*
 * Base for machine parameters: a name, a group, a type and a boxed value, optionally bound to a
 * CompositionNode. The subclass applies a change, and the resulting value is then copied into the
 * bound node's "Value" attribute. This keeps the saved composition in step with playback.
 */
namespace Wavelet_Tracker
{
    public abstract class MachineParameter
    {
        public string parameterName;
        public ParameterType parameterType;
        public int parameterGroup;
        public object parameterValue; // Something used to represent a value. Semantics can change for different values, so subclass.
        public CompositionNode parameterNode;

        public MachineParameter(string name, int groupID, ParameterType type, object defaultValue)
        {
            parameterName = name;
            parameterType = type;
            parameterValue = defaultValue;
            parameterGroup = groupID;
            parameterNode = null;
        }

        public void doParameterChange(MachineParameterChange mpc)
        {
            doParameterChangeImpl(mpc); 
            // The write-back is skipped when no node is bound or when the value is null.
            if (parameterNode != null && parameterValue != null)
            {
                parameterNode.setAttribute("Value", parameterValue);
            }
        }

        public override string ToString()
        {
            return parameterName;
        }

        // Subclasses override to take appropriate action
        public abstract void doParameterChangeImpl(MachineParameterChange mpc);

        public abstract MachineParameterChange interpretCommand(CompositionNode command, string trackName, PlayingPattern playingPatt);

        public abstract CompositionNode toCompositionNode();

        public abstract void fromCompositionNode(CompositionNode node);

        public abstract string paramStr();
    }
}
