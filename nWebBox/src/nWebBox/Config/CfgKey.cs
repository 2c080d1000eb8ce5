using System;

using System.Diagnostics;


namespace nWebBox.Config
{
  /// <summary>
  /// Members carry implicit sequential values, so inserting a key in the middle shifts all later
  /// keys.
  /// </summary>
  public enum CfgKey
  {
    // DataMaster
    RenmenoDataMaster_NetAddress,              
    /// <summary>
    /// DataMaster keys follow.
    /// </summary>
    RenmenoDataMaster_Devices,                
    RenmenoDataMaster_Port,                      
    RenmenoDataMaster_BaudRate,               
    RenmenoDataMaster_ProtocolFrame,          
    RenmenoDataMaster_Interface,
    RenmenoDataMaster_MasterCollisionIdleTime,  
    RenmenoDataMaster_IP_SubnetMask,

    // NativeSettings
    NativeSettings_FirstContact,
    /// <summary>
    /// Native settings keys follow.
    /// </summary>
    NativeSettings_Language,
    NativeSettings_Plantname,
    NativeSettings_Operator,
    NativeSettings_TimezoneKey,
    NativeSettings_TimezoneName,
    NativeSettings_DaylightSaving,
    NativeSettings_IsDaylightSavingTime,

    // NetworkSettings
    NetworkSettings_DhcpUsage,             
    /// <summary>
    /// Network settings keys follow.
    /// </summary>
    NetworkSettings_DhcpName,              
    NetworkSettings_IpAddr,                
    NetworkSettings_SubnetMask,            
    NetworkSettings_Gateway,               
    NetworkSettings_DnsIpAddr,             
    NetworkSettings_NatPort,               
    /// <summary> Dhcp -> aktuell zugewiesene Werte </summary>
    NetworkSettings_DhcpIpAddr,           
    /// <summary> Dhcp -> aktuell zugewiesene Werte </summary>
    NetworkSettings_DhcpSubnetMask,       
    /// <summary> Dhcp -> aktuell zugewiesene Werte </summary>
    NetworkSettings_DhcpGateway,           
    /// <summary> Dhcp -> aktuell zugewiesene Werte </summary>
    NetworkSettings_DhcpDnsIpAddr,              
    /// <summary>
    /// Ports of the webserver and the web service.
    /// </summary>
    NetworkSettings_WebserverPort,         
    NetworkSettings_WebservicePort,        
    NetworkSettings_SunnyDnsUsage,         
    /// <summary>
    /// Holds a password.
    /// </summary>
    NetworkSettings_SunnyDnsPassword,      
    NetworkSettings_ModbusUsage,           
    NetworkSettings_ModbusPort,

    // PortalSettings
    PortalSettings_PortalUse,              
    /// <summary>
    /// Portal settings keys follow.
    /// </summary>
    PortalSettings_TimeSync,               
    PortalSettings_AutoUpdate,          
    PortalSettings_OperatorEmail,          
    PortalSettings_PlantID,                
    /// <summary> interface 1 ABMELDUNG          </summary>
    PortalSettings_Interface1,             
    /// <summary> interface 2 ANMELDUNG          </summary>
    PortalSettings_Interface2,             
    /// <summary>
    /// Proxy server keys follow.
    /// </summary>
    PortalSettings_ProxyServerUse,         
    PortalSettings_ProxyServerUrl,         
    PortalSettings_ProxyServerPort,        
    PortalSettings_ProxyServerAuthenticationUse,     
    PortalSettings_ProxyServerAuthenticationUser,    
    /// <summary>
    /// Holds a password.
    /// </summary>
    PortalSettings_ProxyServerAuthenticationPassword,

    // UploadSettings
    UploadSettings_FTPPushUse,             
    /// <summary>
    /// FTP push keys follow.
    /// </summary>
    UploadSettings_FTPPushServerUrl,       
    UploadSettings_FTPPushServerPort,      
    UploadSettings_FTPPushServerAuthenticationUse,   
    UploadSettings_FTPPushServerAuthenticationUser,  
    /// <summary>
    /// Holds a password.
    /// </summary>
    UploadSettings_FTPPushServerAuthenticationPassword, 
    UploadSettings_FTPPushServerPath,      
    /// <summary>
    /// Last time of an FTP push.
    /// </summary>
    UploadSettings_FTPPushLastTime,

    // DeviceMonitoring
    DeviceMonitoring_Use,                  
    /// <summary>
    /// Device monitoring keys follow.
    /// </summary>
    DeviceMonitoring_EscalationUse,        
    DeviceMonitoring_EMailUse,             
    DeviceMonitoring_EMailAddress,         
    DeviceMonitoring_SMSUse,               
    DeviceMonitoring_SMSNumber,
    
    // PortalSettings Neue Keys
    PortalSettings_UploadCycle,
    /// <summary>
    /// Portal upload and update scheduling keys follow.
    /// </summary>
    PortalSettings_UploadTimeSpan,
    PortalSettings_UploadAttempts,
    PortalSettings_RefreshIpCycle,
    PortalSettings_UploadStartTime,
    PortalSettings_UploadEndTime,
    PortalSettings_UpdateStartTime,
    PortalSettings_UpdateEndTime,
    /// <summary> URL                            </summary>
    PortalSettings_PortalServer,
    /// <summary> Frei konfigurierbarer PortalServer </summary>
    PortalSettings_PortalServerUserDefined,

    // Modem
    Modem_IspPhone,
    /// <summary>
    /// Modem keys follow.
    /// </summary>
    Modem_IspId,
    /// <summary>
    /// Holds a password.
    /// </summary>
    Modem_IspPw,
    /// <summary>
    /// Holds the SIM PIN.
    /// </summary>
    Modem_GsmPin,
    Modem_GprsApn,
    Modem_StaticIPAddressStart,
    Modem_NumberOfRings,

    // DataStorage
    DataStorage_DataPath,
    /// <summary>
    /// Data storage keys follow.
    /// </summary>
    DataStorage_MeanInterval,
    DataStorage_SendAllTestChan,
    DataStorage_SendRENMENOMeanChan,
    DataStorage_SendDeveloperLog,

    // Export Bin2Log
    /// <summary> Transfer bin files to Export directory </summary>
    Bin2Log_Usage,

    // Export Xml
    /// <summary> Copy bin files as XML files to Export directory </summary>
    ExportXml_Usage,

    // Export Csv
    /// <summary> Copy bin files as CSV files to Export directory </summary>
    ExportCsv_Usage,

    /// <summary> File name format used in CSV files </summary>
    ExportCsv_FileNameFormat,

    /// <summary> Timestamp format used in CSV files </summary>
    ExportCsv_TimestampFormat,

    /// <summary> Number format used in CSV files </summary>
    ExportCsv_NumberFormat,

    /// <summary> Line break format used in CSV files </summary>
    ExportCsv_EndOfLineTag,

    /// <summary> Generate column names in CSV files </summary>
    ExportCsv_WriteColumnHeader,

    /// <summary> Column sorting </summary>
    ExportCsv_ColumnSorting,

    /// <summary> Column separation character </summary>
    ExportCsv_ColumnSeparator,

    /// <summary> Filter for channels to be included in export </summary>
    ExportCsv_ChannelSelectionHash,

    /// <summary> Write numeric (and not descriptive) status values
    ///           to the CSV file.
    /// </summary>
    ExportCsv_WriteStatChanNumeric,
    
    // Export Data1
    /// <summary> Copy bin files to Export directory for Data1 recorder </summary>
    Export_Data1Recorder,
    
    /// <summary> Date/time until when files have been exported to a Data1 recorder </summary>
    Export_LastDownloadUntil,

    // Debug
    Debug_Port,                  
    /// <summary>
    /// Debug interface keys follow.
    /// </summary>
    Debug_Baudrate,              
    Debug_Switches,

    // Security
    Security_UserPassword,       
    /// <summary>
    /// Security keys follow; password values are held here.
    /// </summary>
    Security_InstallerPassword,  
    Security_AccessFTP,          
    Security_AccessWriteFTP,     
    Security_AccessExternalMemory,
    Security_AccessRAS,
    /// <summary> Constantly active when true, GUI sets false </summary>
    Security_GprsAlwaysOn,

    // Plant
    Plant_InstallationTimestamp,   
    /// <summary>
    /// Plant keys follow.
    /// </summary>
    Plant_InstallationCounter,    
    Plant_SearchPeripheryUpdatesOnline,
    /// <summary> Version of last scheduled and spreaded SolTrk </summary>
    Plant_LastSpreadedSolTrkVersion,
    
    // SunyPortal
    /// <summary> Short names of all channels as defined in the singleton database </summary>
    MelroBex_ChannelListUpload,

    // System Information
    /// <summary> Installed package with date time </summary>
    SysInfo_InstalledPacket,
    /// <summary> Installed profile with date time </summary>
    SysInfo_InstalledProfile,
    /// <summary> Installed language with date time </summary>
    SysInfo_InstalledLanguage,
    /// <summary> Installed OS with date time </summary>
    SysInfo_InstalledOS,

    /// <summary> Set to true if test system shall be queried
    ///           for software versions.
    /// </summary>
    Developer_UseTestsystem
  }
}
