
/*
 * Carries one meeting room between MeetingRoomDao and its callers as plain get/set properties over
 * private fields, with no checks or defaults of its own. RoomId stays 0 until
 * MeetingRoomDao.Insert writes back the generated id.
 */
namespace Brasator.FlowCore.Office
{
    public class MeetingRoomData
    {
        private int roomId;
        private string roomName;
        private string capacity;
        private string openingHours;
        private string city;
        private string location;
        private string equipmentChecklist;
        private string description;
        private int usageStatus;
        private bool deleteFlag;

        public int RoomId
        {
            get => roomId;
            set => roomId = value;
        }

        public string RoomName
        {
            get => roomName;
            set => roomName = value;
        }

        /// <summary>
        /// Capacity and opening hours are held as text, as read from the table, so any numeric use
        /// needs parsing by the caller.
        /// </summary>
        public string Capacity
        {
            get => capacity;
            set => capacity = value;
        }

        public string OpeningHours
        {
            get => openingHours;
            set => openingHours = value;
        }

        public string City
        {
            get => city;
            set => city = value;
        }

        public string Location
        {
            get => location;
            set => location = value;
        }

        public string EquipmentChecklist
        {
            get => equipmentChecklist;
            set => equipmentChecklist = value;
        }

        public string Description
        {
            get => description;
            set => description = value;
        }

        public int UsageStatus
        {
            get => usageStatus;
            set => usageStatus = value;
        }

        /// <summary>
        /// Filled from the row by MeetingRoomDao.ToData. The Insert and Update statements never
        /// write it.
        /// </summary>
        public bool DeleteFlag
        {
            get => deleteFlag;
            set => deleteFlag = value;
        }
    }
}
