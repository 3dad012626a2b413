/*
 * Appends Unity log messages to debug.log under the persistent data path while the component is
 * enabled.
 */
using System;
using UnityEngine;

using System.IO;

public class FileLogger : MonoBehaviour
{
    private bool _isLogging;
    /// <summary>
    /// Indexed by the LogType value, so the order must stay Error, Assert, Warning, Log, Exception.
    /// </summary>
    private readonly string[] kLogTypes = new string[]{ "ERROR    ", "ASSERT   ", "Warning  ", "Log      ", "Exception"  };
        
    private static FileLogger sInstance;

    public static FileLogger Instance
    {
        get { return sInstance; }
    }

    void Awake ()
    {
        sInstance = this;
    }

    void Start ()
    {
        // The _isLogging flag stops this call and Unity's own OnEnable from registering the
        // handler twice.
        OnEnable ();
    }

    void OnEnable ()
    {
        if (!_isLogging)
        {
            Application.RegisterLogCallback (HandleLog);
            _isLogging = true;
        }
    }

    void OnDisable ()
    {
        if (_isLogging)
        {
            Application.RegisterLogCallback (null);
            _isLogging = false;
        }
    }

    void HandleLog (string logString, string stackTrace, LogType type)
    {
        // The file is opened and closed for each message, and only exceptions also get their stack
        // trace.
        StreamWriter sw = File.AppendText (GetLogFileName ());
        sw.WriteLine (DateTime.Now.ToString ("g") + "\t" + kLogTypes [(int)type] + "\t" + logString);
        if (type == LogType.Exception)
        {
            sw.WriteLine(stackTrace);
        }
        sw.Close();
    }
    private string GetLogFileName ()
    {
        return Application.persistentDataPath + "/debug.log";
    }
}
