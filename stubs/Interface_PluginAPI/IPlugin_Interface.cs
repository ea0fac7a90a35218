// Stand-in for the host program's plug-in API (not served): the interface that DalriZa's
// InterfacePlugin implements, with the members a host calls and nothing more.
namespace Interface_PluginAPI
{
    public interface IPlugin_Interface
    {
        bool Enable_Interface1 { get; }
        bool Enable_Interface2 { get; }
        bool Enable_Interface3 { get; }
        bool Enable_Interface4 { get; }
        bool Enable_Interface5 { get; }
        bool Enable_Interface6 { get; }
        string InterfaceName { get; }
        string PluginAuthorsName { get; }
        bool Requires_Restart { get; }
        /// <summary>Milliseconds between two Game_SendValues calls.</summary>
        int OutputRate { get; }
        bool Has_Initialized { get; }
        int WhatInterface { set; }
        void Initialize();
        void ShutDown();
        bool GameStart();
        /// <summary>Axis values in -1..1.</summary>
        void Game_SendValues(double Axis1a, double Axis2a, double Axis3a, double Axis4a, double Axis5a, double Axis6a, double Axis1b, double Axis2b, double Axis3b, double Axis4b, double Axis5b, double Axis6b);
        void GameEnd();
        object GetSettingsWindow();
        void ResetSettingsWindow();
        void SavePreset(string Name);
        void LoadPreset(string ProName);
    }
}
