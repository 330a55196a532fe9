/*
 * Keeps a tool's cutting settings (speeds, rotation direction, air and oil) as an editable copy.
 * The copy is seeded from the library tool with the same Id, so changes here leave that tool
 * untouched. Tool is looked up again on each access rather than stored.
 */
using System.Linq;

namespace MyCAM.Tools
{
    public class C_CustomTool
    {
        public C_CustomTool() { }
        /// <summary>
        /// Id must match a tool in C_Tools.ListOfTools, because each copy below reads through Tool,
        /// and FirstOrDefault yields null when nothing matches.
        /// </summary>
        public C_CustomTool(int id)
        {
            Id = id;

            RPM = Tool.RPM;
            CutSpeed = Tool.CutSpeed;
            InsertSpeed = Tool.InsertSpeed;
            IsClockWise = Tool.IsClockWise;

            AirSwitch = Tool.AirSwitch;
            AirPercentage = Tool.AirPercentage;

            OilSwitch = Tool.OilSwitch;
            OilPercentage = Tool.OilPercentage;
        }

        public C_Tool Tool => C_Tools.ListOfTools.FirstOrDefault(x => x.Id == Id);
        public int Id { get; set; } = 0;
        public double RPM { get; set; } = 0;
        public double CutSpeed { get; set; } = 0;
        public double InsertSpeed { get; set; } = 0;
        public bool IsClockWise { get; set; }
        public bool AirSwitch { get; set; } = false;
        public double AirPercentage { get; set; } = 0;
        public bool OilSwitch { get; set; } = false;
        public double OilPercentage { get; set; } = 0;

        /// <summary>
        /// Tool needs no copying: the clone finds the same library tool through Id.
        /// </summary>
        public C_CustomTool Clone()
        {
            return new C_CustomTool()
            {
                Id = Id,
                RPM = RPM,
                CutSpeed = CutSpeed,
                InsertSpeed = InsertSpeed,
                IsClockWise = IsClockWise,
                AirSwitch = AirSwitch,
                AirPercentage = AirPercentage,
                OilSwitch = OilSwitch,
                OilPercentage = OilPercentage,
            };
        }

    }
}
