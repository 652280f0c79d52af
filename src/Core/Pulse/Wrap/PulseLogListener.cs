/*
 * Forwards the physiology engine's log messages to the Unity console, each prefixed with its
 * level; Error goes through LogError and the other levels, Fatal included, through plain Log.
 */
using Pulse.CDM;
using UnityEngine;

namespace Core.Pulse.Wrap
{
    public class PulseLogListener : ILogListener
    {
        public void Debug(string msg)
        {
            UnityEngine.Debug.Log("[PhysiologyCore.Debug] " + msg);
        }

        public void Info(string msg)
        {
            UnityEngine.Debug.Log("[PhysiologyCore.Info] " + msg);
        }

        public void Warning(string msg)
        {
            UnityEngine.Debug.Log("[PhysiologyCore.Warning] " + msg);
        }

        public void Error(string msg)
        {
            UnityEngine.Debug.LogError("[PhysiologyCore.Error] " + msg);
        }

        public void Fatal(string msg)
        {
            UnityEngine.Debug.Log("[PhysiologyCore.Fatal] " + msg);
        }
    }
}
