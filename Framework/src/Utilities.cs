using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Diagnostics.Eventing;
using Ionic.Zip;

namespace Framework {
  public static class Utilities {
    private const string LOGTAG = "Utilities: ";

    private static readonly Version _osVersion = Environment.OSVersion.Version;
    private static readonly Version _presentationFrameworkVersion = Assembly.GetAssembly(typeof(Window)).GetName().Version;

    /// <summary>
    /// Splits a packed 0xAARRGGBB value into its four channel bytes; 0x80FF0000 gives alpha 128,
    /// red 255, green 0, blue 0.
    /// </summary>
    public static Color GetColorFromArgbDword(uint color) {
      return Color.FromArgb(
        (byte)((color & 0xff000000) >> 24),
        (byte)((color & 0x00ff0000) >> 16),
        (byte)((color & 0x0000ff00) >> 8),
        (byte)((color & 0x000000ff) >> 0));
    }

    /// <summary>
    /// Reads the 32 bits as unsigned, so -1 becomes 4294967295 rather than staying -1.
    /// </summary>
    public static long IntToLong(Int32 value) {
      return (value & 0x00000000FFFFFFFFL);
    }

    /// <summary>
    /// Provide the X coordinate for a mouse event from its parameter LPARAM
    /// </summary>
    /// <param name="lParam"></param>
    /// <returns></returns>
    public static int GET_X_LPARAM(IntPtr lParam) {
      return LOWORD(unchecked((int)lParam.ToInt64()));
    }

    /// <summary>
    /// Provide the Y coordinate for a mouse event from its parameter LPARAM
    /// </summary>
    /// <param name="lParam"></param>
    /// <returns></returns>
    public static int GET_Y_LPARAM(IntPtr lParam) {
      return HIWORD(unchecked((int)lParam.ToInt64()));
    }

    /// <summary>
    /// The cast to short keeps the sign, so a coordinate left of or above the window comes back
    /// negative; 0xFFFF0000 gives -1, not 65535.
    /// </summary>
    public static int HIWORD(int i) {
      return (short)(i >> 16);
    }

    /// <summary>
    /// Masks to the low 16 bits and casts to short so values from 0x8000 up come back negative;
    /// 0x0000FFFF gives -1.
    /// </summary>
    public static int LOWORD(int i) {
      return (short)(i & 0xFFFF);
    }

    public static bool IsOSVistaOrNewer {
      get {
        return _osVersion >= new Version(6, 0);
      }
    }

    public static bool IsOSWindows7OrNewer {
      get {
        return _osVersion >= new Version(6, 1);
      }
    }

    /// <summary>
    /// Identifies the Windows version the program runs on.
    /// </summary>
    /// <returns>"xp", "window7" or an empty string</returns>
    public static string CheckOSVersion() {
      OperatingSystem osVersion = Environment.OSVersion;
      string userOperatingSystem = string.Empty;
      if (osVersion.Platform == PlatformID.Win32NT) {
        switch (osVersion.Version.Major) {
          case 5:
            if (osVersion.Version.Minor != 0) {
              userOperatingSystem = "xp";
            }
            else {
              break;
            }
            break;
          case 6:
            if (osVersion.Version.Minor != 0) {
              userOperatingSystem = "window7";
            }
            else {
              break;
            }
            break;
        }
      }
      return userOperatingSystem;
    }

    public static bool IsPresentationFrameworkVersionLessThan4 {
      get {
        return _presentationFrameworkVersion < new Version(4, 0);
      }
    }

    /// <summary>
    /// Every directory is checked before the archive is started, so a missing one produces no
    /// output file. Returns false on any failure except running out of memory, which is rethrown.
    /// </summary>
    public static bool ZipDirectories(List<string> directories, string outputFile) {
      try {
        // An empty list passes the check and saves an archive with no entries.
        foreach (string directory in directories) {
          if (!Directory.Exists(directory))
            throw new AddinException("Invalid directory");
        }
        using (ZipFile zip = new ZipFile()) {
          foreach (string directory in directories)
            zip.AddDirectory(directory);
          zip.Save(outputFile);
        }
        return true;
      }
      catch (OutOfMemoryException) {
        throw;  // No point in continuing if out of memory
      }
      catch (Exception ex) {
        Logger.Debug(LOGTAG + "ZipUtil(): Failed to zip directory (error='" + ex.Message + "'", ex);
      }
      return false;
    }

    /// <summary>
    /// Creates a directory if needed
    /// </summary>
    /// <param name="strDir">The full directory path</param>
    /// <returns>
    /// <para>true => Success; The directory exists. </para>
    /// <para>false => Failure</para>
    /// </returns>
    public static bool CreateDirectoryIfNeeded(string strDir) {
      try {
        if (!Directory.Exists(strDir)) {
          Directory.CreateDirectory(strDir);
        }
        return true;
      }
      catch (OutOfMemoryException) {
        // No point in continuing if we're out of memory
        throw;
      }
      catch (Exception) {
        return false;
      }
    }

    /// <summary>
    /// Gets the size of the files in a directory
    /// </summary>
    /// <param name="strDir">The full directory path</param>
    /// <param name="strFileSuffix">E.g. ".log"</param>
    /// <returns>The size in bytes, 0 if not available</returns>
    public static long GetDirectorySize(string strDir, string strFileSuffix) {
      long llDirSize = 0;
      if (!Directory.Exists(strDir)) {
        return llDirSize;
      }
      // Only the top directory is searched; subdirectories are not counted. An empty suffix
      // matches every file.
      string[] strFiles = Directory.GetFiles(strDir, "*" + strFileSuffix);
      foreach (string strFile in strFiles) {
        FileInfo fi = new FileInfo(strFile);
        llDirSize += fi.Length;
      }
      return llDirSize;
    }

    /// <summary>
    /// Deletes the oldest file in a folder.
    /// </summary>
    /// <param name="strDir">The full directory path</param>
    /// <param name="strFileSuffix">E.g. ".log"</param>
    public static long DeleteOldestFile(string strDir, string strFileSuffix, string logTag) {
      long deletedFileSizeInBytes = 0;
      DirectoryInfo directoryInfo;
      FileInfo[] fileInfo;
      try {
        directoryInfo = new DirectoryInfo(strDir);
        fileInfo = directoryInfo.GetFiles("*" + strFileSuffix);
        if (fileInfo.Length == 0) {
          Logger.Debug(logTag + "No files to delete in folder " + strDir);
          return deletedFileSizeInBytes;
        }
      }
      catch (IOException) {
        Logger.Debug(logTag + "Invalid directory: " + strDir);
        return deletedFileSizeInBytes;
      }
      catch (SecurityException) {
        Logger.Debug(logTag + "Permission denied accessing the directory: " + strDir);
        return deletedFileSizeInBytes;
      }
      // Sorting ascending by last write time puts the oldest file at index 0; with equal times
      // either file may be chosen.
      Array.Sort<FileInfo>(fileInfo, delegate(FileInfo f1, FileInfo f2) {
        return f1.LastWriteTime.CompareTo(f2.LastWriteTime);
      }
      );
      string deletedFilePath = fileInfo[0].FullName;

      Logger.Debug(logTag + "Deleting file " + deletedFilePath);
      try {
        File.Delete(deletedFilePath);
        Logger.Debug(logTag + "Deleted file" + deletedFilePath);

        // The length comes from the FileInfo read before deletion, so it is still available after
        // the file is gone.
        deletedFileSizeInBytes = fileInfo[0].Length;
      }
      catch (IOException e) {
        Logger.Debug(logTag + "Error deleting " + deletedFilePath + ' ' + e.Message);
        deletedFileSizeInBytes = 0;
      }
      catch (UnauthorizedAccessException e) {
        Logger.Debug(logTag + "Error deleting " + deletedFilePath + ' ' + e.Message);
      }
      return deletedFileSizeInBytes;
    }

    /// <summary>
    /// Logs the DPI scale and the resolution of the screen that holds the given window.
    /// </summary>
    /// <param name="hwnd"></param>
    /// <param name="m"></param>
    public static void CheckCurrentScreenResolution(IntPtr hwnd, Matrix m) {
      System.Windows.Forms.Screen currentScreen = System.Windows.Forms.Screen.FromHandle(hwnd);
      Logger.Debug(LOGTAG + " current screen DPI " + m.M11 * 100 + "%. Current screen resolution: " +
                            currentScreen.Bounds.Width + " * " + currentScreen.Bounds.Height + " Is it primary screen? " + currentScreen.Primary);
    }

    public static void CheckPCMemory() {
      Microsoft.VisualBasic.Devices.ComputerInfo comp = new Microsoft.VisualBasic.Devices.ComputerInfo();
      // TotalPhysicalMemory is in bytes; dividing by 1024 logs kilobytes, so 8589934592 bytes
      // shows as 8388608K.
      Logger.UpdateLogFile(LOGTAG + "Machine's total physical memory is " + comp. TotalPhysicalMemory / 1024 + "K.");
    }
  }
}
