/*
 * Holds the integer error codes tasks report, as named constants grouped into numeric bands by
 * area: passwords from 500, file access from 900, settings files from 1000, device buffer at 2000,
 * firmware update and bootloader from 3000, settings views from 4000, UI hosts from 5000, device
 * work from 6000, clock from 7000, reset at 8000 and memory dump from 9000. NO_ERROR is -1, the
 * same number as FileIoErrorEnum.NoError, and every other code here is positive. Being const, each
 * value is copied into calling code at compile time, so renumbering one needs its users rebuilt.
 */
namespace ZenteVel.Tasks
{
    /// <summary>
    /// Class to tie a number to a user defined error
    /// </summary>
    public static class TaskError
    {
        /// <summary>
        /// No Error
        /// </summary>
        public const int NO_ERROR = -1;
        /// <summary>
        /// User Canceled Task
        /// </summary>
        public const int USER_CANCELED = 10;

        /// <summary>
        /// Application is already opened (Tasks that require exclusive control of resources - namely DPView)
        /// </summary>
        public const int APP_ALREADY_OPENED = 20;

        /// <summary>
        /// General/Unknown Error
        /// </summary>
        public const int GENERAL_UNKNOWN = 100;


        /// <summary>
        /// One or more tasks are not exclusive tasks.
        /// Only one task can run at a time.
        /// </summary>
        public const int TASKGROUP_NOT_EXCLUSIVE = 200;

        /// <summary>
        /// Password failures step by ten from 500, so the numbers between them stay free.
        /// </summary>
        public const int PASSWORD_INVALID = 500;

        public const int PASSWORD_INVALID_RESET_DEVICE = 510;

        public const int PASSWORD_CANNOT_READ_FROM_Mem = 520;

        /// <summary>
        /// File access failures run consecutively from 900 to 904.
        /// </summary>
        public const int FILEIO_INVALID_PATH = 900;

        public const int FILEIO_INVALID_DIR = 901;

        public const int FILEIO_FILE_NOT_FOUND = 902;

        public const int FILEIO_NOT_AUTHORIZED = 903;

        public const int FILE_IN_USE_BY_ANOTHER_PROCESS = 904;

        /// <summary>
        /// Setting file and source failures from 1000.
        /// </summary>
        public const int SETTING_FILE_CORRUPT = 1000;

        public const int SETTING_NO_XML_FILE = 1001;

        public const int SETTING_XML_INVALID = 1010;

        public const int SETTING_CANT_GET_FROM_SOURCE = 1100;

        public const int SETTING_SAVE_NOT_SUCCESSFUL = 1101;

        public const int DEVICEBUFFER_NO_BUFFER_EXISTS = 2000;

        /// <summary>
        /// Firmware update codes from 3005; bootloader codes follow from 3040.
        /// </summary>
        public const int DFU_COMMAND_FAILED = 3005;

        public const int DFU_DEVICE_FAILED_TO_ENTER_DFU_MODE = 3008;

        public const int DFU_MORE_THAN_ONE_DEVICE_DETECTED = 3010;

        public const int DFU_REBOOT_USER_CANCELLED = 3013;

        public const int DFU_BOOTLOADER_VERSION_UNSUPPORTED = 3020;

        public const int DFU_ERASE_FAILED = 3021;

        public const int DFU_PROGRAM_FAILED = 3022;

        public const int DFU_VERIFY_FAILED = 3023;

        public const int DFU_DID_NOT_LEAVE = 3030;

        public const int BOOTLOADER_INVALID = 3040;

        public const int BOOTLOADER_DOWNLOAD_FAILED = 3041;

        public const int BOOTLOADER_TE600AGR118APPFW_HAS_NO_REVISION = 3045;

        public const int BOOTLOADER_FIRMWARE_REVISION_CONFLICT = 3050;

        public const int BOOTLOADER_FIRMWARE_MULTIPLE_FOUND = 3052;

        public const int BOOTLOADER_ERROR_OBTAINING_BOOTLOADER = 3055;

        public const int INVALIDCONFIG_PREV_TASK_NO_INFO = 3200;

        /// <summary>
        /// Settings view failures in the 4000s.
        /// </summary>
        public const int SETTINGSVIEW_SOURCE_AND_DATA_NOT_SUPPORTED = 4010;

        public const int SETTINGSVIEW_MEMMAP_MISMATCH = 4030;

        public const int SETTINGSVIEW_ENTITY_OR_HOST_NULL = 4040;

        public const int SETTINGSVIEW_SETTINGS_NOT_AVAILABLE = 4060;

        public const int SETTINGSVIEW_GENERROR = 4100;

        public const int CONFIGUIHOST_HOSTNULL = 5010;

        public const int CONFIGUIHOST_GENERROR = 5030;

        /// <summary>
        /// Device task and communication codes in the 6000s.
        /// </summary>
        public const int DEVICE_PREVIOUS_TASK_NO_SETTINGS = 6010;

        public const int DEVICE_PREVIOUS_TASK_NO_SETTINGS_DS = 6020;

        public const int DEVICE_ITASKSOUCE_NOT_SUPPORTED = 6030;

        public const int DEVICE_ITASKSOUCE_MEMMAP_MISMATCH = 6040;

        public const int DEVICE_COMMS_EXCEEDED_TRIES = 6050;

        public const int DEVICE_SENDMSG_ERROR = 6050;

        public const int DEVICE_WAIT_TIMEOUT = 6200;

        public const int DEVICE_MULTIPLE_DEVICES = 6210;

        /// <summary>
        /// Clock failures: time at 7100, date at 7200.
        /// </summary>
        public const int SETTINGS_SET_TIME_FAILED = 7100;

        public const int SETTING_SET_DATE_FAILED = 7200;

        public const int RESET_DEVICE_FAILED = 8000;

        /// <summary>
        /// Memory dump task codes in the 9000s.
        /// </summary>
        public const int MEMDUMP_ITaskSet_UNSUPPORTED = 9000;

        public const int MEMDUMP_ITaskSet_GETDS_UNSUPPORTED = 9010;
    }
}
