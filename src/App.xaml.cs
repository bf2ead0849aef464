/*
 * Runs the WPF application as a single instance and, at startup, decides whether a folder path
 * given on the command line becomes the last selected folder. Main holds a named system semaphore
 * for the whole run, and a second launch that finds it already created returns before building any
 * window. Application_Startup reads the "/path" argument and then runs two WMI checks in order.
 * The first looks for a USB hub with the expected vendor and product IDs; the second looks for a
 * USB disk drive with the expected physical IDs that owns the given drive. Only when both pass is
 * the user asked, and the answer either stores the path in UserSettings or clears it.
 */
using QuaroTia.Common;
using System;
using System.Windows;
using System.Management;
using System.Threading;

namespace QuaroTia
{
    public partial class App : Application
    {
        /// <summary>
        /// These prefix and ID pairs are matched against Win32_USBHub device IDs, and the length of
        /// each ID constant sets how many characters are cut after its prefix.
        /// </summary>
        const string VENDER_ID_PREFIX = "VID_";
        const string PRODUCT_ID_PREFIX = "PID_";
        const string VENDER_ID = "2DE9";
        const string PRODUCT_ID = "1388";

        /// <summary>
        /// The same scheme is applied to the PNPDeviceID of a USB Win32_DiskDrive, where vendor and
        /// product follow VEN_ and PROD_.
        /// </summary>
        const string PHYSICAL_VENDER_ID_PREFIX = "VEN_";
        const string PHYSICAL_PRODUCT_ID_PREFIX = "PROD_";
        const string PHYSICAL_VENDER_ID = "FENVONIX";
        const string PHYSICAL_PRODUCT_ID = "D'ACTION_360_S";

        [STAThread]
        public static void Main()
        {
            // 多重起動防止用セマフォの生成
            bool createdNew;
            // createdNew is false when another process already created a semaphore under this
            // name; the using block keeps the handle until Run returns, so the guard lasts the
            // whole session.
            using (var semaphore = new Semaphore(1, 1, "jp.co.fenvonix.QuaroTia", out createdNew))
            {
                // 既に起動している場合
                if (!createdNew)
                {
                    // A second instance exits silently, showing nothing.
                    return;
                }

                // 起動してない場合
                var app = new App();
                // InitializeComponent loads the markup-defined application state before Run starts
                // the message loop; Run blocks until the application shuts down.
                app.InitializeComponent();
                app.Run();
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Empty means no path was given, which skips both device checks.
            string filepath = "";
            // The value after "/path" is taken. A later "/path" overrides an earlier one, a last
            // "/path" with no value is ignored, and surrounding double quotes are stripped.
            for (var i = 0; i != e.Args.Length; ++i) {
                if (e.Args[i] == "/path" && i + 1 < e.Args.Length) {
                    filepath = e.Args[i + 1].Trim(new Char[] { '"' });
                }
            }

            // The conditions short-circuit: the partition and drive walk runs only when a path
            // exists and a matching hub was found.
            if (!string.IsNullOrEmpty(filepath) && IsDactionConnected() && IsDactionConnectedToDrive(filepath))
            {
                // Yes stores the path as the last selected folder; No stores null, so an earlier
                // selection is cleared too.
                if (MessageBox.Show(QuaroTia.Properties.Languages.OpenWithDactionStorageMessage, "Information", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    UserSettings.SetLastSelectedFolderPath(filepath);
                }
                else
                {
                    UserSettings.SetLastSelectedFolderPath(null);
                }
            }
        }

        /// <summary>
        /// Scans every Win32_USBHub instance for a device ID holding VID_ with the expected vendor
        /// and PID_ with the expected product. For example, an ID containing VID_2DE9&amp;PID_1388
        /// yields vendorID "2DE9" and productID "1388" and returns true.
        /// </summary>
        bool IsDactionConnected()
        {
            using var searcher = new ManagementObjectSearcher("select * from win32_usbhub");
            using var hubs = searcher.Get();
            foreach (ManagementBaseObject obj in hubs)
            {
                // Instances without a deviceid string are skipped.
                var deviceID = ((ManagementObject)obj)["deviceid"] as string;
                if (deviceID != null)
                {
                    var index = deviceID.IndexOf(VENDER_ID_PREFIX);
                    if (index != -1)
                    {
                        // Exactly as many characters as the expected ID are taken after the
                        // prefix, so only that many are compared.
                        var vendorID = deviceID.Substring(index + VENDER_ID_PREFIX.Length, VENDER_ID.Length);
                        index = deviceID.IndexOf(PRODUCT_ID_PREFIX);
                        if (index != -1)
                        {
                            var productID = deviceID.Substring(index + PRODUCT_ID_PREFIX.Length, PRODUCT_ID.Length);
                            if (vendorID == VENDER_ID && productID == PRODUCT_ID)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            // Reached when no hub matches, including when the query returns no instances.
            return false;
        }
        /// <summary>
        /// Walks each USB disk drive to its partitions and each partition to its logical disks
        /// through WMI ASSOCIATORS queries. Returns true when a logical disk whose DeviceID equals
        /// letter as a whole string belongs to a drive whose PNPDeviceID carries the expected VEN_
        /// and PROD_ values.
        /// </summary>
        private bool IsDactionConnectedToDrive(string letter) {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_DiskDrive Where InterfaceType='USB'");

            foreach (ManagementObject drive in searcher.Get())
            {
                string deviceID = drive.GetPropertyValue("DeviceID").ToString();
                // The searcher's query is replaced at each step down the chain, and each Get runs
                // the query that is current at that moment.
                searcher.Query.QueryString = "ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + deviceID + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
                ManagementObjectCollection partitions = searcher.Get();

                // Drives without partitions, and further down partitions without logical disks,
                // are skipped.
                if (partitions.Count == 0) continue;
                foreach (var partition in partitions)
                {
                    string partitionID = ((ManagementObject)partition).GetPropertyValue("DeviceID").ToString();
                    searcher.Query.QueryString = "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partitionID + "'} WHERE AssocClass = Win32_LogicalDiskToPartition";
                    // Use the query string to retrieve a collection of logical drives, and loop through each record
                    ManagementObjectCollection logicalDrives = searcher.Get();

                    if (logicalDrives.Count == 0) continue;
                    foreach (var logicalDisk in logicalDrives)
                    {
                        string driveLetter = ((ManagementObject)logicalDisk).GetPropertyValue("DeviceID").ToString();

                        // compare physical DevideID and DriveID to QUAROTIA
                        string physicalDeviceID = drive.GetPropertyValue("PNPDeviceID").ToString();
                        // Only the logical disk matching letter has its drive's physical IDs
                        // checked.
                        if (driveLetter == letter) {
                            int index = physicalDeviceID.IndexOf(PHYSICAL_VENDER_ID_PREFIX);
                            if (index != -1) {
                                // As in the hub check, the expected ID's length decides how many
                                // characters after the prefix are compared.
                                var vendorID = physicalDeviceID.Substring(index + PHYSICAL_VENDER_ID_PREFIX.Length, PHYSICAL_VENDER_ID.Length);
                                index = physicalDeviceID.IndexOf(PHYSICAL_PRODUCT_ID_PREFIX);
                                if (index != -1)
                                {
                                    var productID = physicalDeviceID.Substring(index + PHYSICAL_PRODUCT_ID_PREFIX.Length, PHYSICAL_PRODUCT_ID.Length);
                                    if (vendorID == PHYSICAL_VENDER_ID && productID == PHYSICAL_PRODUCT_ID)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached when no matching drive owns the given letter.
            return false;
        }
    }
}
