namespace AndroidProc
{
    public enum AdbSdkError
    {
        /// <summary>
        /// Zero means success; every other member is a failure code.
        /// </summary>
        ERROR_STATUS_SUCCESS = 0,
        ERROR_STATUS_FAILURE = 1,
        ERROR_STATUS_TIMEOUT = 2,
        ERROR_STATUS_ERROR = 3,
        ERROR_PARAM_INVALID = 4,
        ERROR_MEMORY_ALLOC = 5,
        ERROR_FILE_NONEXIST = 6,
        ERROR_ACCESS_LIMITED = 7,
        ERROR_BUFFER_LIMITED = 8,
        ERROR_DIR_CREATE = 9,
        ERROR_EVENT_CREATE = 10,
        ERROR_PATH_RETRIEVE = 11,
        ERROR_WAIT_OBJECT = 12,
        ERROR_PROCESS_SNAPSHOT = 13,
        ERROR_PROCESS_CREATE = 14,
        ERROR_PROCESS_OPEN = 15,
        ERROR_PIPE_CREATE = 16,
        ERROR_PIPE_CONFIG = 17,
        ERROR_PIPE_PEEK = 18,
        ERROR_PIPE_EMPTY = 19,
        ERROR_PIPE_READ = 20,
        ERROR_PIPE_WRITE = 21,
        ERROR_JSON_BUILD = 22,
        ERROR_INIT_ALREADY = 23,
        ERROR_DEVICE_NOT_EXIST = 24,
        ERROR_PATH_NOT_EXIST = 25,

        /// <summary>
        /// 已经连接的地址无法解析通过 adb connect 192.168.0.120
        /// 停用Wlan后无法链接设备 关联操作的设备需要连接 Wlan
        /// </summary>
        ERROR_ADB_UNKNOWN_HOST = 26,
        /// <summary>
        /// adb connect无法链接 提示无法链接设备需要重启Android
        /// </summary>
        ERROR_ADB_CANNOT_CONNECT_TO_DAEMON = 27,

        /// <summary>
        /// 包程序/路径不存在
        /// </summary>
        ERROR_PACKAGE_NOT_EXIST = 28,
        /// <summary>
        /// grep: /proc/ece/mtkfps_info: Permission denied
        /// grep: /sys/class/leds/lcd-backlight/brightness: Permission denied
        /// </summary>
        ERROR_GREP_PERMISSION_DENIED = 29,

        /// <summary>
        /// Explicit values run without gaps from 0 to 36, so a new member placed among them must
        /// take an unused number.
        /// </summary>
        ERROR_IP_ADDRESS_EMPTY = 30,

        // INSTALL错误信息
        ERROR_ADB_INSTALL_UNKNOW_ERROR = 31,
        /// <summary>
        /// xiaomi oppo vivo samsung
        /// 解决方式 uninstall pack.name
        /// </summary>
        ERROR_INSTALL_FAILED_ALREADY_EXISTS = 32,

        /// <summary>
        /// Vendor install failures each have their own code, so callers can react per vendor rather
        /// than through the generic install error.
        /// </summary>
        ERROR_OPPO_INSTALL_APK_FAILED = 33,
        /// <summary>
        /// 降级安装问题
        /// </summary>
        ERROR_ADB_INSTALL_FAILED_VERSION_DOWNGRADE = 34,

        /// <summary>
        /// INSTALL_FAILED_USER_RESTRICTED:
        /// (user 11): Permission Denial: Installation of app uri com.android.packageinstaller.InstallAppProgress and package null requires user confirmation
        /// </summary>
        ERROR_ADB_INSTALL_FAILED_USER_RESTRICTED = 35,
        /// <summary>
        /// android 9.0 apk
        /// </summary>
        ERROR_ADB_INSTALL_PARSE_FAILED_NO_CERTIFICATES = 36,
        /// <summary>
        /// From here on values are implicit and follow on from 36, so inserting a member in this
        /// tail shifts every later value.
        /// </summary>
        ERROR_ADB_DAEMON_NOT_RUNNING,
        ERROR_XIAOMI_INSTALL_APK_FAILED,
        ERROR_VIVO_INSTALL_APK_FAILED,

        /// <summary>
        /// Shell parsing failures, kept apart from the install errors above.
        /// </summary>
        ERROR_NO_CLOSING_QUOTE,
        ERROR_UNKNOW_COMMAND,

        ERROR_ADB_INSTALL_DEVICE_UNAUTHORIZED,

        ERROR_ADB_INSTALL_FAILED_NOT_ENOUGH_SPACE,

        /// <summary>
        /// Reading vendor properties can fail on its own, separately from the shell permission
        /// failure below.
        /// </summary>
        ERROR_CANT_GET_MIUI_TIMECOE,
        ERROR_CANT_GET_MIUI_VERSIONNAME,
        ERROR_SHELL_NOT_PERMISSION_ACCESS
    }
}
