using UnityEngine;

/// <summary>
/// Outputs the log from the debug console to a file on the device. 
/// Useful for debugging features on device when you can't hook up to an output window.
/// </summary>
public class OutputToFileLogger : UnityService<OutputToFileLogger>
{
    const string FILE_NAME = "DebugLogFile.txt";

    const string PlayerImage_File_NAME = "PlayerImageTest.png";

    public enum LogType 
    {
        GAMECENTER_LOGIN,
        WWWREQUEST,
        DEBUG,
        NONE
    }

    System.IO.StreamWriter _logFile;

    static bool UseLog()
    {
        // Every logging method checks this, so while it returns false no log file is created or
        // written.
        return false; // Turn this on when we have problems to determine our log file on hardware
    }
        
    public void CreateLogFile()
    {
        if (!UseLog())
            return;

        try 
        {
            Debug.Log("***********************Writing to device file*****************");
            Debug.Log(Application.persistentDataPath + "/" + FILE_NAME);
            Debug.Log("***********************Writing to device file*****************");
          
            string logFile = Application.persistentDataPath + "/" + FILE_NAME;
            
            // If the file exists, write to an alternate file instead
            if (System.IO.File.Exists(logFile)) 
            {
                // Once the first file exists it is kept, and every later run writes the "1" file
                // instead, replacing it. Replace changes every ".txt" in the full path, not only
                // the extension.
                logFile = logFile.Replace(".txt", "1.txt");
                if (System.IO.File.Exists(logFile))
                    System.IO.File.Delete(logFile);
            }
                        
            _logFile = System.IO.File.CreateText(logFile);
            _logFile.WriteLine("----Debug File Info----");
        }
        catch (System.Exception ex)
        {
            Debug.LogError("CreateLogFile Failed: " + ex.ToString());
        }
    }

    // Make sure we close our file so that we can view it
    public override void OnApplicationPauseOrQuit()
    {
        // Closing flushes buffered lines, which may otherwise never reach the file.
        if (UseLog() && _logFile != null)
            _logFile.Close();
    }

    public void AddLogInfo(string logText, LogType logType)
    {
        if (UseLog() )
        {
            if (logType != LogType.NONE)
            {
                // Created on first use. If creation fails, the writer stays null and the next call
                // tries again.
                if (_logFile == null)
                    CreateLogFile();
                if (_logFile != null)
                        _logFile.WriteLine(logType.ToString() + " : " + logText);
            }
        }
    }

    /// <summary>
    /// This is not gated by UseLog, so it always writes.
    /// </summary>
    public void WritePlayerImagePNGFile(byte[] pngByte)
    {
        string logFile = Application.persistentDataPath + "/"+PlayerImage_File_NAME;
        // If the file exists, write to an alternate file instead
        if (System.IO.File.Exists(logFile))
        {
            // The first image is kept, and later calls replace the "1" copy.
            logFile = logFile.Replace(".png", "1.png");
            if (System.IO.File.Exists(logFile))
                System.IO.File.Delete(logFile);
        }

        System.IO.File.WriteAllBytes(logFile, pngByte);
    }
}
