using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Ralvitra.Model.App;
using Ralvitra.Model.Compaction;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Hardware;
using Ralvitra.Model.Location;
using Ralvitra.Model.Project;
using Ralvitra.Model.Session;
using Ralvitra.Model.Settings;
using Ralvitra.Model.User;

namespace Ralvitra.Services.DataAccess
{
    /// <summary>
    /// Data provider interface
    /// </summary>
    public interface IModelProvider
    {
        #region App

        /// <summary>
        /// Application settings
        /// </summary>
        /// <returns></returns>
        Task<AppSystem> GetApllicationInformation();

        /// <summary>
        /// Synchronous setter paired with the async getter above, so no completion or failure is
        /// reported to the caller.
        /// </summary>
        void SetApllicationInformation(AppSystem apllicationInformation);

        /// <summary>
        /// Returns the application-wide settings record.
        /// </summary>
        Task<AppSettings> GetApplicationSettings();

        /// <summary>
        /// Fire-and-forget setter. Callers can't await persistence.
        /// </summary>
        void SetApplicationSettings(AppSettings apllicationInformation);
        #endregion

        #region Settings

        /// <summary>
        /// Gets device settings
        /// </summary>
        /// <returns></returns>
        Task<UserDeviceSettings> GetDeviceSettings();

        /// <summary>
        /// Fire-and-forget. The async SaveRalvitraUserDeviceSettings is the awaitable alternative.
        /// </summary>
        void SetUserDeviceSettings(UserDeviceSettings settings);

        /// <summary>
        /// Gets compaction settings
        /// </summary>
        /// <returns></returns>
        Task<UserCompactionSettings> GetCompactionSettings();

        /// <summary>
        /// Fire-and-forget. Use SaveRalvitraUserCompactionSettings when the result matters.
        /// </summary>
        void SetCompactionSettings(UserCompactionSettings settings);

        /// <summary>
        /// Gets calculation settings
        /// </summary>
        /// <returns></returns>
        Task<UserCalculationSettings> GetCalculationSettings();

        /// <summary>
        /// Fire-and-forget. Use SaveRalvitraUserCalculationSettings when the result matters.
        /// </summary>
        void SetCalculationSettings(UserCalculationSettings settings);

        /// <summary>
        /// Gets aggregation settings
        /// </summary>
        /// <returns></returns>
        Task<List<UserAggregationSettings>> GetAggregationSettings();

        /// <summary>
        /// Replaces the aggregation settings with the given list. Nothing is awaited or reported.
        /// </summary>
        void SetAggregationSettings(List<UserAggregationSettings> settings);

        #endregion

        #region Database

        /// <summary>
        /// Database exists
        /// </summary>
        /// <returns></returns>
        bool PrivateDataseExists();

        /// <summary>
        /// Init database
        /// </summary>
        /// <param name="projectId"></param>
        Task<bool> InitPrivateDatabase();

        /// <summary>
        /// Clears database
        /// </summary>
        /// <param name="projectId"></param>
        bool ClearPrivateDatabase();

        /// <summary>
        /// Database exists
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        bool ProjectDatabaseExists(int projectId);

        /// <summary>
        /// Init new database
        /// </summary>
        /// <param name="session"></param>
        Task<bool> InitDatabase(int projectId);

        /// <summary>
        /// Clears a database
        /// </summary>
        /// <param name="projectId"></param>
        bool ClearDatabase(int projectId);

        /// <summary>
        /// Gets project files
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        Task<List<string>> GetProjectFiles(int projectId);

        /// <summary>
        /// Gets private files
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        Task<List<string>> GetPrivateFiles();

        /// <summary>
        /// Compress db
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        Task<bool> CompressDb(int project);
        #endregion

        #region Application state

        /// <summary>
        /// Saves Application state
        /// </summary>
        /// <param name="astate"></param>
        /// <returns></returns>
        Task<bool> CreateAppSystem(AppSystem astate);

        /// <summary>
        /// Saves Application state
        /// </summary>
        /// <param name="astate"></param>
        /// <returns></returns>
        Task<bool> SaveAppSystem(AppSystem astate);

        /// <summary>
        /// Gets Application state
        /// </summary>
        /// <param name="astate"></param>
        /// <returns></returns>
        Task<AppSystem> GetAppSystem();

        /// <summary>
        /// Deletes Application state
        /// </summary>
        /// <param name="astate"></param>
        /// <returns></returns>
        Task<bool> DeleteAppSystem();
        #endregion

        #region AppSettings
        /// <summary>
        /// Saves AppSettings
        /// </summary>
        /// <param name="appSettings"></param>
        /// <returns></returns>
        Task<bool> CreateAppSettings(AppSettings appSettings);

        /// <summary>
        /// Saves AppSettings
        /// </summary>
        /// <param name="appSettings"></param>
        /// <returns></returns>
        Task<bool> SaveAppSettings(AppSettings appSettings);

        /// <summary>
        /// Gets AppSettings
        /// </summary>
        /// <param name="appSettingsId"></param>
        /// <returns></returns>
        Task<AppSettings> GetAppSettings(int appSettingsId);

        /// <summary>
        /// Deletes AppSettings
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        Task<bool> DeleteAppSettings(int appId);
        #endregion

        #region Hardware

        /// <summary>
        /// Saves equipment
        /// </summary>
        /// <param name="equipment"></param>
        /// <returns></returns>
        Task<bool> CreateEquipment(Equipment equipment);

        /// <summary>
        /// Saves equipment
        /// </summary>
        /// <param name="equipment"></param>
        /// <returns></returns>
        Task<bool> SaveEquipment(Equipment equipment);

        /// <summary>
        /// Deletes equipment
        /// </summary>
        /// <param name="equipmentId"></param>
        /// <returns></returns>
        Task<bool> DeleteEquipment(int equipmentId);

        /// <summary>
        /// Gets equipments
        /// </summary>
        /// <param name="equipmentId"></param>
        /// <returns></returns>
        Task<IQueryable<Equipment>> GetEquipments(params Expression<Func<Equipment, object>>[] properties);

        /// <summary>
        /// Gets an selected equipment
        /// </summary>
        /// <param name="equipmentId"></param>
        /// <returns></returns>
        Task<Equipment> GetEquipment(int equipmentId, params Expression<Func<Equipment, object>>[] properties);

        /// <summary>
        /// Saves published equipment
        /// </summary>
        /// <param name="equipment"></param>
        /// <returns></returns>
        Task<bool> CreatePairedEquipment(PairedEquipment equipment);

        /// <summary>
        /// Updates publish equipment
        /// </summary>
        /// <param name="equipment"></param>
        /// <returns></returns>
        Task<bool> SavePairedEquipment(PairedEquipment equipment);

        /// <summary>
        /// Deletes published  equipment
        /// </summary>
        /// <param name="equipmentId"></param>
        /// <returns></returns>
        Task<bool> DeletePairedEquipment(int equipmentId);

        /// <summary>
        /// Gets publish equipments
        /// </summary>
        /// <param name="equipmentId"></param>
        /// <returns></returns>
        Task<IQueryable<PairedEquipment>> GetPairedEquipments(params Expression<Func<PairedEquipment, object>>[] properties);

        /// <summary>
        /// Gets published equpiment by id
        /// </summary>
        /// <param name="equipmentId"></param>
        /// <returns></returns>
        Task<PairedEquipment> PairedEquipment(int equipmentId, params Expression<Func<PairedEquipment, object>>[] properties);

        #endregion

        #region Licences

        /// <summary>
        /// Has access to pro
        /// </summary>
        /// <returns></returns>
        Task<bool> HasAccessToProLicense();
        /// <summary>
        /// Saves license
        /// </summary>
        /// <param name="license"></param>
        /// <returns></returns>
        Task<bool> CreateLicense(License license);

        /// <summary>
        /// Saves license
        /// </summary>
        /// <param name="license"></param>
        /// <returns></returns>
        Task<bool> SaveLicense(License license);

        /// <summary>
        /// Deletes license
        /// </summary>
        /// <param name="licenseId"></param>
        /// <returns></returns>
        Task<bool> DeleteLicense(int licenseId);

        /// <summary>
        /// Gets license
        /// </summary>
        /// <param name="licenseId"></param>
        /// <returns></returns>
        Task<License> GetLicense(int licenseId, params Expression<Func<License, object>>[] properties);

        /// <summary>
        /// Gets license
        /// </summary>
        /// <param name="equipmentId"></param>
        /// <returns></returns>
        Task<IQueryable<License>> GetLicenses(int equipmentId, params Expression<Func<License, object>>[] properties);
        #endregion

        #region Project

        /// <summary>
        /// Saves Ralvitra project
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        Task<bool> CreateRalvitraProject(Project project);

        /// <summary>
        /// Saves Ralvitra project
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        Task<bool> SaveRalvitraProject(Project project);

        /// <summary>
        /// Deletes Ralvitra project
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        Task<bool> DeleteRalvitraProject(int projectId);

        /// <summary>
        /// Gets Ralvitra project
        /// </summary>
        /// <param name="equipmentId"></param>
        /// <returns></returns>
        Task<IQueryable<Project>> GetRalvitraProjects(params Expression<Func<Project, object>>[] properties);

        /// <summary>
        /// Gets an project
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<Project> GetRalvitraProject(int projectId, params Expression<Func<Project, object>>[] properties);
        #endregion

        #region Session

        /// <summary>
        /// Saves Ralvitra session
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task<bool> CreateRalvitraSession(RalvitraSession session);

        /// <summary>
        /// Saves Ralvitra session
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task<bool> SaveRalvitraSession(RalvitraSession session);

        /// <summary>
        /// Deletes Ralvitra session
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        Task<bool> DeleteRalvitraSession(int sessionId);

        /// <summary>
        /// Gets Ralvitra project
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        Task<IQueryable<RalvitraSession>> GetRalvitraSessions(int pojectid, params Expression<Func<RalvitraSession, object>>[] properties);

        /// <summary>
        /// Gets an project
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<RalvitraSession> GetRalvitraSession(int sessionId, params Expression<Func<RalvitraSession, object>>[] properties);
        #endregion

        #region Location
        /// <summary>
        /// Saves RALVITRA locaiton 
        /// </summary>
        /// <param name="locaiton"></param>
        /// <returns></returns>
        Task<bool> CreateRalvitraLocation(RalvitraLocation locaiton);

        /// <summary>
        /// Saves RALVITRA locaiton 
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task<bool> SaveRalvitraLocation(RalvitraLocation location);

        /// <summary>
        /// Deletes RALVITRA locaiton 
        /// </summary>
        /// <param name="locationId"></param>
        /// <returns></returns>
        Task<bool> DeleteRalvitraLocation(int locationId);

        /// <summary>
        /// Gets RALVITRA locaiton
        /// </summary>
        /// <param name="sesisonId"></param>
        /// <returns></returns>
        Task<IQueryable<RalvitraLocation>> GetRalvitraLocations(int sesisonId, params Expression<Func<RalvitraLocation, object>>[] properties);

        /// <summary>
        /// Gets an RALVITRA locaiton
        /// </summary>
        /// <param name="locationId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<RalvitraLocation> GetRalvitraLocation(int locationId, params Expression<Func<RalvitraLocation, object>>[] properties);
        #endregion

        #region Compaction
        /// <summary>
        /// Saves  compaction 
        /// </summary>
        /// <param name="locaiton"></param>
        /// <returns></returns>
        Task<bool> CreateCompaction(Compaction compaction);

        /// <summary>
        /// Saves  compaction 
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task<bool> SaveCompaction(Compaction compaction);

        /// <summary>
        /// Deletes  compaction 
        /// </summary>
        /// <param name="compactionId"></param>
        /// <returns></returns>
        Task<bool> DeleteCompaction(int compactionId);

        /// <summary>
        /// Gets  compaction
        /// </summary>
        /// <param name="locationId"></param>
        /// <returns></returns>
        Task<IQueryable<Compaction>> GetCompactions(int locationId, params Expression<Func<Compaction, object>>[] properties);

        /// <summary>
        /// Gets an compaction
        /// </summary>
        /// <param name="compactionId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<Compaction> GetCompaction(int compactionId, params Expression<Func<Compaction, object>>[] properties);
        #endregion

        #region Location files
        /// <summary>
        /// Saves RALVITRA locaiton file
        /// </summary>
        /// <param name="locaiton"></param>
        /// <returns></returns>
        Task<bool> CreateRalvitraLocationFile(RalvitraLocationFile locationFile);

        /// <summary>
        /// Saves RALVITRA locaiton file
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task<bool> SaveRalvitraLocationFile(RalvitraLocationFile locationFile);

        /// <summary>
        /// Deletes RALVITRA locaiton file
        /// </summary>
        /// <param name="locationFileId"></param>
        /// <returns></returns>
        Task<bool> DeleteRalvitraLocationFile(int locationFileId);

        /// <summary>
        /// Gets project locaiton file
        /// </summary>
        /// <param name="sesisonId"></param>
        /// <returns></returns>
        Task<IQueryable<RalvitraLocationFile>> GetRalvitraLocationFiles(int locationId, params Expression<Func<RalvitraLocationFile, object>>[] properties);

        /// <summary>
        /// Gets project locaiton file paths
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        Task<List<String>> GetLocationFilePaths(int projectId);

        /// <summary>
        /// Gets an RALVITRA locaiton
        /// </summary>
        /// <param name="locationId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<RalvitraLocationFile> GetRalvitraLocationFile(int locationFileId, params Expression<Func<RalvitraLocationFile, object>>[] properties);
        #endregion

        #region Drops
        /// <summary>
        /// Saves RALVITRA drop drop 
        /// </summary>
        /// <param name="locaiton"></param>
        /// <returns></returns>
        Task<bool> CreateRalvitraDrop(RalvitraDrop drop);

        /// <summary>
        /// Saves RALVITRA drop  
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task<bool> SaveRalvitraDrop(RalvitraDrop drop);

        /// <summary>
        /// Deletes RALVITRA drop  
        /// </summary>
        /// <param name="dropId"></param>
        /// <returns></returns>
        Task<bool> DeleteRalvitraDrop(int dropId);

        /// <summary>
        /// Gets drop
        /// </summary>
        /// <param name="locaitonId"></param>
        /// <returns></returns>
        Task<IQueryable<RalvitraDrop>> GetRalvitraDrops(int locaitonId, params Expression<Func<RalvitraDrop, object>>[] properties);

        /// <summary>
        /// Gets an RALVITRA locaiton
        /// </summary>
        /// <param name="dropId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<RalvitraDrop> GetRalvitraDrop(int dropId, params Expression<Func<RalvitraDrop, object>>[] properties);
        /// <summary>
        /// Saves RALVITRA dorpRaw data 
        /// </summary>
        /// <param name="locaiton"></param>
        /// <returns></returns>
        Task<bool> CreateRalvitraDropRawData(RalvitraDropRawData dropData);

        /// <summary>
        /// Saves RALVITRA drop raw data  
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task<bool> SaveRalvitraDropRawData(RalvitraDropRawData dropData);

        /// <summary>
        /// Deletes RALVITRA drop RAW data  
        /// </summary>
        /// <param name="dropId"></param>
        /// <returns></returns>
        Task<bool> DeleteRalvitraDropRawData(int rawDataId);

        /// <summary>
        /// Gets an RALVITRA drop raw data
        /// </summary>
        /// <param name="dropId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<RalvitraDropRawData> GetRalvitraDropRawData(int rawDataId, params Expression<Func<RalvitraDropRawData, object>>[] properties);

        /// <summary>
        /// Saves RALVITRA dorpRaw measurment
        /// </summary>
        /// <param name="locaiton"></param>
        /// <returns></returns>
        Task<bool> CreateRalvitraDropMeasurment(RalvitraDropMeasurement measurment);


        /// <summary>
        /// Batch overload that stores several measurements in one call. It returns a single result
        /// for the whole list.
        /// </summary>
        Task<bool> CreateRalvitraDropMeasurment(List<RalvitraDropMeasurement> measurments);

        /// <summary>
        /// Saves RALVITRA drop raw data  
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task<bool> SaveRalvitraDropMeasurment(RalvitraDropMeasurement measurment);

        /// <summary>
        /// Deletes RALVITRA drop RAW data  
        /// </summary>
        /// <param name="dropId"></param>
        /// <returns></returns>
        Task<bool> DeleteRalvitraDropMeasurment(int measurmentId);


        /// <summary>
        /// Deletes RALVITRA drop measurments  
        /// </summary>
        /// <param name="dropId"></param>
        /// <returns></returns>
        Task<bool> DeleteRalvitraDropMeasurments(int dropId);

        /// <summary>
        /// Gets drop measurments
        /// </summary>
        /// <param name="dropId"></param>
        /// <returns></returns>
        Task<IQueryable<RalvitraDropMeasurement>> GetRalvitraDropMeasurments(int dropId, params Expression<Func<RalvitraDropMeasurement, object>>[] properties);

        /// <summary>
        /// Gets an RALVITRA measurment
        /// </summary>
        /// <param name="dropId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<RalvitraDropMeasurement> GetRalvitraDropMeasurment(int measurmentdD, params Expression<Func<RalvitraDropMeasurement, object>>[] properties);
        #endregion

        #region  RalvitraDropSettings
        /// <summary>
        /// Saves RALVITRA drop drop 
        /// </summary>
        /// <param name="locaiton"></param>
        /// <returns></returns>
        Task<bool> CreateRalvitraDropSettings(RalvitraDropSettings settings);

        /// <summary>
        /// Saves RALVITRA settings  
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task<bool> SaveRalvitraDropSettings(RalvitraDropSettings settings);

        /// <summary>
        /// Deletes RALVITRA drop  
        /// </summary>
        /// <param name="dropId"></param>
        /// <returns></returns>
        Task<bool> DeleteRalvitraDropSettigns(int settingsId);

        /// <summary>
        /// Gets an RALVITRA Drop settings
        /// </summary>
        /// <param name="dropId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<RalvitraDropSettings> GetDropSettings(int settingsId, params Expression<Func<RalvitraDropSettings, object>>[] properties);
        #endregion

        #region  RalvitraDeviceSettings
        /// <summary>
        /// Saves RALVITRA device settings 
        /// </summary>
        /// <param name="locaiton"></param>
        /// <returns></returns>
        Task<bool> CreateRalvitraUserDeviceSettings(UserDeviceSettings uSettings);

        /// <summary>
        /// Saves RALVITRA device settings  
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task<bool> SaveRalvitraUserDeviceSettings(UserDeviceSettings uSettings);

        /// <summary>
        /// Deletes RALVITRA device settings  
        /// </summary>
        /// <param name="dropId"></param>
        /// <returns></returns>
        Task<bool> DeleteRalvitraUserDeviceSettings(int uSettingsId);

        /// <summary>
        /// Gets an RALVITRA device settings
        /// </summary>
        /// <param name="dropId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<UserDeviceSettings> GetRalvitraUserDeviceSettings(int uSettingsId, params Expression<Func<UserDeviceSettings, object>>[] properties);
        #endregion

        #region RalvitraCalculationSettings
        /// <summary>
        /// Saves RALVITRA calculation settings 
        /// </summary>
        /// <param name="locaiton"></param>
        /// <returns></returns>
        Task<bool> CreateRalvitraUserCalculationSettings(UserCalculationSettings uSettings);

        /// <summary>
        /// Saves RALVITRA calculation settings  
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task<bool> SaveRalvitraUserCalculationSettings(UserCalculationSettings uSettings);

        /// <summary>
        /// Deletes RALVITRA calculation settings  
        /// </summary>
        /// <param name="dropId"></param>
        /// <returns></returns>
        Task<bool> DeleteRalvitraUserCalculationSettings(int uSettingsId);

        /// <summary>
        /// Gets an RALVITRA calculation settings
        /// </summary>
        /// <param name="dropId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<UserCalculationSettings> GetRalvitraUserCalculationSettings(int uSettingsId, params Expression<Func<UserCalculationSettings, object>>[] properties);
        #endregion

        #region RalvitraCompactionSettings
        /// <summary>
        /// Saves RALVITRA compaction settings 
        /// </summary>
        /// <param name="locaiton"></param>
        /// <returns></returns>
        Task<bool> CreateRalvitraUserCompactionSettings(UserCompactionSettings uSettings);

        /// <summary>
        /// Saves RALVITRA compaction settings  
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task<bool> SaveRalvitraUserCompactionSettings(UserCompactionSettings uSettings);

        /// <summary>
        /// Deletes RALVITRA compaction settings  
        /// </summary>
        /// <param name="dropId"></param>
        /// <returns></returns>
        Task<bool> DeleteUserCompactionSettings(int uSettingsId);

        /// <summary>
        /// Gets an RALVITRA compaction settings
        /// </summary>
        /// <param name="dropId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<UserCompactionSettings> GetRalvitraUserCompactionSettings(int uSettingsId, params Expression<Func<UserCompactionSettings, object>>[] properties);
        #endregion

        #region UserAggregatoinSettings
        /// <summary>
        /// Saves User aggretation settings 
        /// </summary>
        /// <param name="locaiton"></param>
        /// <returns></returns>
        Task<bool> CreateUserAggregationSettings(UserAggregationSettings uSettings);

        /// <summary>
        /// Saves RALVITRA compaction settings  
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task<bool> SaveUserAggregationSettings(UserAggregationSettings uSettings);

        /// <summary>
        /// Deletes RALVITRA compaction settings  
        /// </summary>
        /// <param name="dropId"></param>
        /// <returns></returns>
        Task<bool> DeleteUserAggregationSettings(int uSettingsId);

        /// <summary>
        /// Gets an RALVITRA compaction settings
        /// </summary>
        /// <param name="dropId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<UserAggregationSettings> GetUserAggregationSettings(int uSettingsId, params Expression<Func<UserAggregationSettings, object>>[] properties);

        /// <summary>
        /// Gets an RALVITRA compaction settings
        /// </summary>
        /// <param name="dropId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<IQueryable<UserAggregationSettings>> GetUserAggregationSettingsList(int userId, params Expression<Func<LocationAggregation, object>>[] properties);

        #endregion

        #region ProjectAggregations
        /// <summary>
        /// Saves project aggregation
        /// </summary>
        /// <param name="locaiton"></param>
        /// <returns></returns>
        Task<bool> CreateProjectAggregation(ProjectAggregation aggregation);

        /// <summary>
        /// Saves project aggregation  
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task<bool> SaveProjectAggregation(ProjectAggregation aggregation);

        /// <summary>
        /// Deletes Project aggregation
        /// </summary>
        /// <param name="dropId"></param>
        /// <returns></returns>
        Task<bool> DeleteProjectAggregation(int aggregationId);

        /// <summary>
        /// Gets an RALVITRA compaction settings
        /// </summary>
        /// <param name="aggregationId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<IQueryable<ProjectAggregation>> GetProjectAggregations(int projectId, params Expression<Func<ProjectAggregation, object>>[] properties);

        /// <summary>
        /// Gets one project aggregation by its id, loading the listed navigation properties.
        /// </summary>
        Task<ProjectAggregation> GetProjectAggregation(int aggregationId, params Expression<Func<ProjectAggregation, object>>[] properties);
        #endregion

        #region SessionAggregations
        /// <summary>
        /// Saves project aggregation
        /// </summary>
        /// <param name="locaiton"></param>
        /// <returns></returns>
        Task<bool> CreateSessionAggregation(SessionAggregation aggregation);

        /// <summary>
        /// Saves project aggregation  
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task<bool> SaveSessionAggregation(SessionAggregation aggregation);

        /// <summary>
        /// Deletes Session aggregation
        /// </summary>
        /// <param name="dropId"></param>
        /// <returns></returns>
        Task<bool> DeleteSessionAggregation(int aggregationId);

        /// <summary>
        /// Gets an RALVITRA compaction settings
        /// </summary>
        /// <param name="aggregationId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<IQueryable<SessionAggregation>> GetSessionAggregations(int sessionId, params Expression<Func<SessionAggregation, object>>[] properties);

        /// <summary>
        /// Gets one session aggregation by its id, loading the listed navigation properties.
        /// </summary>
        Task<SessionAggregation> GetSessionAggregation(int aggregationId, params Expression<Func<SessionAggregation, object>>[] properties);
        #endregion

        #region LocationAggregations
        /// <summary>
        /// Saves Location aggregation
        /// </summary>
        /// <param name="locaiton"></param>
        /// <returns></returns>
        Task<bool> CreateLocationAggregation(LocationAggregation aggregation);

        /// <summary>
        /// Saves Location aggregation  
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task<bool> SaveLocationAggregation(LocationAggregation aggregation);

        /// <summary>
        /// Deletes Location aggregation
        /// </summary>
        /// <param name="dropId"></param>
        /// <returns></returns>
        Task<bool> DeleteLocationAggregation(int aggregationId);

        /// <summary>
        /// Gets an RALVITRA location aggregation
        /// </summary>
        /// <param name="aggregationId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<IQueryable<LocationAggregation>> GetLocationAggregations(int locationId, params Expression<Func<LocationAggregation, object>>[] properties);

        /// <summary>
        /// Gets one location aggregation by its id, loading the listed navigation properties.
        /// </summary>
        Task<LocationAggregation> GetLocationAggregation(int aggregationId, params Expression<Func<LocationAggregation, object>>[] properties);
        #endregion
    }
}
