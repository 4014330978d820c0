using Galmetec.ServerEngine.Client.JsonFx;

namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// An amount of one reagent; Type holds a ReagentType name.
    /// </summary>
    public class Reagent
    {
        public string Type { get; set; }

        public int Quantity { get; set; }

        /// <summary>
        /// None when Type names no reagent.
        /// </summary>
        [JsonIgnore]
        public ReagentType ReagentType
        {
            get
            {
                foreach (ReagentType type in System.Enum.GetValues(typeof(ReagentType)))
                {
                    if (type.ToString() == Type)
                    {
                        return type;
                    }
                }
                return ReagentType.None;
            }
        }
    }
}
