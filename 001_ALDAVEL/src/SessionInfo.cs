using ALDAVEL.Objects;
using System;

namespace ALDAVEL
{
    /// <summary>
    /// Marked serializable so a session's channel choices and offset can be saved and reloaded as
    /// one object graph; any field added here is stored with it.
    /// </summary>
    [Serializable]
    public class SessionInfo
    {
        #region Constructor
        /// <summary>
        /// Leaves every channel name at "Off", every definition null and the offset at 0.0.
        /// </summary>
        public SessionInfo()
        {

        }

        #endregion
        #region Version

        private Version m_Version = new Version("1.0.0.0");

        /// <summary>
        /// The application version which was used to save this session info.
        /// Could be used during import to check for deprecated functions.
        /// </summary>
        public Version Version
        {
            // Exposes the stored instance itself, so changes made through it are not seen by
            // IsModified.
            get { return m_Version; }
            // Unlike the channel setters, this one does not set IsModified.
            set { m_Version = value; }
        }

        #endregion
        #region Velocity to Distance Offset (V2D)

        // Velocity To Distance Offset, defined in meters
        private double m_V2DOffset = 0.0;
        /// <summary>
        /// Velocity to distance offset defined in meters
        /// </summary>
        public double V2D_Offset
        {
            // Positive, negative and zero values are all accepted as given.
            get { return m_V2DOffset; }
            set
            {
                // Every setter below follows this pattern: store, then flag the session as
                // changed, even when the new value equals the old one.
                m_V2DOffset = value;
                // Stays true until outside code clears it.
                IsModified = true;
            }
        }

        #endregion
        #region Gear
        // Gear name
        private string m_GearName = "Off";

        // Gear definition
        private SignalDefinition m_GearDef;

        /// <summary>
        /// Gear name. Off if not used
        /// </summary>
        public string GearName
        {
            // Returns "Off" until a channel is chosen; callers compare against that text to tell
            // whether the gear channel is in use.
            get
            {
                return m_GearName;
            }
            set
            {
                // The name and the definition are separate fields and nothing here keeps them in
                // step; setting one leaves the other unchanged.
                m_GearName = value;
                IsModified = true;
            }
        }

        /// <summary>
        /// Gear signal definition
        /// </summary>
        public SignalDefinition GearDefinition
        {
            get
            {
                return m_GearDef;
            }
            set
            {
                // A null definition is accepted and still sets IsModified.
                m_GearDef = value;
                IsModified = true;
            }
        }
        #endregion
        #region Speed
        // Speed name
        private string m_SpeedName = "Off";

        // Speed definition
        private SignalDefinition m_SpeedDef;

        /// <summary>
        /// Speed name. Off if not used
        /// </summary>
        public string SpeedName
        {
            get
            {
                return m_SpeedName;
            }
            set
            {
                // Null is accepted and replaces the "Off" default.
                m_SpeedName = value;
                IsModified = true;
            }
        }

        /// <summary>
        /// Speed signal definition
        /// </summary>
        public SignalDefinition SpeedDefinition
        {
            get
            {
                return m_SpeedDef;
            }
            set
            {
                m_SpeedDef = value;
                IsModified = true;
            }
        }
        #endregion
        #region Engine Speed
        // Engine speed name
        private string m_EngineSpeedName = "Off";

        // Engine speed definition
        private SignalDefinition m_EngineSpeedDef;

        /// <summary>
        /// Engine speed name. Off if not used
        /// </summary>
        public string EngineSpeedName
        {
            get
            {
                return m_EngineSpeedName;
            }
            set
            {
                m_EngineSpeedName = value;
                IsModified = true;
            }
        }

        /// <summary>
        /// Engine speed signal definition
        /// </summary>
        public SignalDefinition EngineSpeedDefinition
        {
            get
            {
                return m_EngineSpeedDef;
            }
            set
            {
                m_EngineSpeedDef = value;
                IsModified = true;
            }
        }
        #endregion
        #region Throttle
        // Throttle name
        private string m_ThrottleName = "Off";

        // Throttle definition
        private SignalDefinition m_ThrottleDef;

        /// <summary>
        /// Throttle name. Off if not used
        /// </summary>
        public string ThrottleName
        {
            get
            {
                return m_ThrottleName;
            }
            set
            {
                m_ThrottleName = value;
                IsModified = true;
            }
        }

        /// <summary>
        /// Throttle signal definition
        /// </summary>
        public SignalDefinition ThrottleDefinition
        {
            get
            {
                return m_ThrottleDef;
            }
            set
            {
                // Stores the reference as given, so later changes to that object are not seen by
                // IsModified.
                m_ThrottleDef = value;
                IsModified = true;
            }
        }
        #endregion
        #region Brake
        // Brake name
        private string m_BrakeName = "Off";

        // Brake definition
        private SignalDefinition m_TBrakeDef;

        /// <summary>
        /// Brake name. Off if not used
        /// </summary>
        public string BrakeName
        {
            get
            {
                return m_BrakeName;
            }
            set
            {
                m_BrakeName = value;
                IsModified = true;
            }
        }

        /// <summary>
        /// Brake signal definition
        /// </summary>
        public SignalDefinition BrakeDefinition
        {
            get
            {
                // The backing field's name differs from the pattern, but it serves only the brake
                // channel.
                return m_TBrakeDef;
            }
            set
            {
                m_TBrakeDef = value;
                IsModified = true;
            }
        }
        #endregion
        #region Laptime
        // Lap time name
        private string m_LapTimeName = "Off";

        // Lap time  definition
        private SignalDefinition m_LapTimeDef;

        /// <summary>
        /// Lap time name. Off if not used
        /// </summary>
        public string LapTimeName
        {
            get
            {
                return m_LapTimeName;
            }
            set
            {
                m_LapTimeName = value;
                IsModified = true;
            }
        }

        /// <summary>
        /// Lap time signal definition
        /// </summary>
        public SignalDefinition LapTimeDefinition
        {
            // Null until assigned.
            get
            { return m_LapTimeDef; }
            set
            {
                m_LapTimeDef = value;
                IsModified = true;
            }
        }
        #endregion
        #region Horizontal Acceleration

        // Horizontal acceleration name
        private string m_HorizontalAccelerationName = "Off";

        // Horizontal acceleration  definition
        private SignalDefinition m_HorizontalAccelerationDef;

        /// <summary>
        /// Horizontal acceleration name. Off if not used
        /// </summary>
        public string HorizontalAccelerationName
        {
            get
            {
                return m_HorizontalAccelerationName;
            }
            set
            {
                m_HorizontalAccelerationName = value;
                IsModified = true;
            }
        }

        /// <summary>
        /// Horizontal acceleration signal definition
        /// </summary>
        public SignalDefinition HorizontalAccelerationDefinition
        {
            get
            {
                return m_HorizontalAccelerationDef;
            }
            set
            {
                m_HorizontalAccelerationDef = value;
                IsModified = true;
            }
        }
        #endregion
        #region Lateral Acceleration

        // Lateral acceleration name
        private string m_LateralAccelerationName = "Off";

        // Lateral acceleration  definition
        private SignalDefinition m_LateralAccelerationDef;

        /// <summary>
        /// Lateral acceleration name. Off if not used
        /// </summary>
        public string LateralAccelerationName
        {
            get
            {
                return m_LateralAccelerationName;
            }
            set
            {
                m_LateralAccelerationName = value;
                IsModified = true;
            }
        }

        /// <summary>
        /// Lateral acceleration signal definition
        /// </summary>
        public SignalDefinition LateralAccelerationDefinition
        {
            get
            {
                return m_LateralAccelerationDef;
            }
            set
            {
                m_LateralAccelerationDef = value;
                IsModified = true;
            }
        }
        #endregion
        #region LED
        // LED name
        private string m_LEDName = "Off";

        // LED definition
        private SignalDefinition m_LEDDef;

        /// <summary>
        /// LED name. Off if not used
        /// </summary>
        public string LEDName
        {
            // LED uses the same "Off" convention as the measured channels.
            get
            {
                return m_LEDName;
            }
            set
            {
                m_LEDName = value;
                IsModified = true;
            }
        }

        /// <summary>
        /// LED signal definition
        /// </summary>
        public SignalDefinition LEDDefinition
        {
            get
            {
                return m_LEDDef;
            }
            set
            {
                m_LEDDef = value;
                IsModified = true;
            }
        }
        #endregion

        // Boolean value for keeping track of modifications
        public bool IsModified = false;
    }
}
