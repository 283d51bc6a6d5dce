namespace Zalvimex.Common.Shared.Cultures {
    /// <summary>
    ///   Classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zalvimex.Common.Shared.Cultures.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à An error occurred on Mirelor servers. Zalvimex will try to automatically reconnect to servers..
        /// </summary>
        public static string AlertUser_MirelorConnectionLostMessage {
            get {
                return ResourceManager.GetString("AlertUser_MirelorConnectionLostMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connection is now restored..
        /// </summary>
        public static string AlertUser_MirelorConnectionRestoredMessage {
            get {
                return ResourceManager.GetString("AlertUser_MirelorConnectionRestoredMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mirelor server connection.
        /// </summary>
        public static string AlertUser_MirelorConnectionTitle {
            get {
                return ResourceManager.GetString("AlertUser_MirelorConnectionTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Failure.
        /// </summary>
        public static string AlertUser_BackgroundTaskFailedTitle {
            get {
                return ResourceManager.GetString("AlertUser_BackgroundTaskFailedTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Success.
        /// </summary>
        public static string AlertUser_BackgroundTaskSuccessTitle {
            get {
                return ResourceManager.GetString("AlertUser_BackgroundTaskSuccessTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à An error occurred while trying to send log files.
        /// </summary>
        public static string AlertUser_CannotSendLogsException {
            get {
                return ResourceManager.GetString("AlertUser_CannotSendLogsException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Please log in again to Zalvimex to send log files.
        /// </summary>
        public static string AlertUser_CannotSendLogsNoAuthToken {
            get {
                return ResourceManager.GetString("AlertUser_CannotSendLogsNoAuthToken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à An error occurred while sending log files! Please validate with the support team.
        /// </summary>
        public static string AlertUser_CannotSendLogsNotFoundError {
            get {
                return ResourceManager.GetString("AlertUser_CannotSendLogsNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à An error occurred while trying to send log files on server.
        /// </summary>
        public static string AlertUser_CannotSendLogsWebRequestError {
            get {
                return ResourceManager.GetString("AlertUser_CannotSendLogsWebRequestError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Zalvimex {0} is not compatible with Mirelor {1} or later. Please download and install required Mirelor version {2} for using this Zalvimex version..
        /// </summary>
        public static string AlertUser_CompatibilityError {
            get {
                return ResourceManager.GetString("AlertUser_CompatibilityError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Zalvimex {0} might not be compatible with your current Mirelor version ({1}). We advise you to upgrade to latest Mirelor version..
        /// </summary>
        public static string AlertUser_CompatibilityWarning {
            get {
                return ResourceManager.GetString("AlertUser_CompatibilityWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Are you sure you want to update this device ?.
        /// </summary>
        public static string AlertUser_ConfirmDeviceUpdateMessage {
            get {
                return ResourceManager.GetString("AlertUser_ConfirmDeviceUpdateMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à The battery charge level is too low. To proceed, please charge your device..
        /// </summary>
        public static string AlertUser_DeviceUpdateLowBattery {
            get {
                return ResourceManager.GetString("AlertUser_DeviceUpdateLowBattery", resourceCulture);
            }
        }

        public static string AlertUser_DeviceUpdateCloseApps {
            get {
                return ResourceManager.GetString("AlertUser_DeviceUpdateCloseApps", resourceCulture);
            }
        }

        public static string Button_ok {
            get {
                return ResourceManager.GetString("Button_ok", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Your device is now operating in debug mode. Please close it properly after completion..
        /// </summary>
        public static string AlertUser_DebugModeMessage {
            get {
                return ResourceManager.GetString("AlertUser_DebugModeMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Device do not acknowledge database installation. Try to disconnect and reconnect the device..
        /// </summary>
        public static string AlertUser_DeviceDoesNotAckDatabase {
            get {
                return ResourceManager.GetString("AlertUser_DeviceDoesNotAckDatabase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Waiting for the device to reconnect.
        ///
        ///Please wait a moment..
        /// </summary>
        public static string AlertUser_DeviceDoesNotReconnectInAppMode {
            get {
                return ResourceManager.GetString("AlertUser_DeviceDoesNotReconnectInAppMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Waiting for the device to reconnect in boot mode.
        ///
        ///Please wait a moment..
        /// </summary>
        public static string AlertUser_DeviceDoesNotReconnectInBootMode {
            get {
                return ResourceManager.GetString("AlertUser_DeviceDoesNotReconnectInBootMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à An error occurred while trying to eject the device..
        /// </summary>
        public static string AlertUser_EjectDeviceFailed {
            get {
                return ResourceManager.GetString("AlertUser_EjectDeviceFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à You may now unplug the device..
        /// </summary>
        public static string AlertUser_EjectDeviceSuccess {
            get {
                return ResourceManager.GetString("AlertUser_EjectDeviceSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Device eject.
        /// </summary>
        public static string AlertUser_EjectDeviceTitle {
            get {
                return ResourceManager.GetString("AlertUser_EjectDeviceTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Failed to change desired serial number to: {0}.
        /// </summary>
        public static string AlertUser_FailedToChangeSerialNumber {
            get {
                return ResourceManager.GetString("AlertUser_FailedToChangeSerialNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Failed to create device configuration in database..
        /// </summary>
        public static string AlertUser_FailedToConnectDeviceToMirelor {
            get {
                return ResourceManager.GetString("AlertUser_FailedToConnectDeviceToMirelor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Failed to start flash device to bootmode..
        /// </summary>
        public static string AlertUser_FailedToStartFlashDeviceStep {
            get {
                return ResourceManager.GetString("AlertUser_FailedToStartFlashDeviceStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Failed to write software or database to device..
        /// </summary>
        public static string AlertUser_FailedToWriteToMemoryDevice {
            get {
                return ResourceManager.GetString("AlertUser_FailedToWriteToMemoryDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Loading memory zones failed.
        /// </summary>
        public static string AlertUser_FailToLoadZones {
            get {
                return ResourceManager.GetString("AlertUser_FailToLoadZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Failed to find device SN {0} on Mirelor. Check you are logged in the right environment..
        /// </summary>
        public static string AlertUser_JobRetrievalDeviceNotFound {
            get {
                return ResourceManager.GetString("AlertUser_JobRetrievalDeviceNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cannot find new jobs on device {0}.
        /// </summary>
        public static string AlertUser_JobRetrievalEmptyJobRemainingOnDevice {
            get {
                return ResourceManager.GetString("AlertUser_JobRetrievalEmptyJobRemainingOnDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Failed while transmitting jobs.
        /// </summary>
        public static string AlertUser_JobRetrievalFailedSendingToServer {
            get {
                return ResourceManager.GetString("AlertUser_JobRetrievalFailedSendingToServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Failed while reading job data files.
        /// </summary>
        public static string AlertUser_JobRetrievalFailedToReadJobData {
            get {
                return ResourceManager.GetString("AlertUser_JobRetrievalFailedToReadJobData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Failed while obtaining job information.
        /// </summary>
        public static string AlertUser_JobRetrievalFailedToRetrieveJobInfo {
            get {
                return ResourceManager.GetString("AlertUser_JobRetrievalFailedToRetrieveJobInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Failed while trying to select job folder.
        /// </summary>
        public static string AlertUser_JobRetrievalFailedToSelectJob {
            get {
                return ResourceManager.GetString("AlertUser_JobRetrievalFailedToSelectJob", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à File system interface is not found on {0}.
        /// </summary>
        public static string AlertUser_JobRetrievalFSInterfaceNotFound {
            get {
                return ResourceManager.GetString("AlertUser_JobRetrievalFSInterfaceNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unexpected error occurred while retrieving jobs.
        /// </summary>
        public static string AlertUser_JobRetrievalGeneralException {
            get {
                return ResourceManager.GetString("AlertUser_JobRetrievalGeneralException", resourceCulture);
            }
        }

		/// <summary>
		///   Recherche une chaîne localisée semblable à Couldn't find any job on device {0}.
		/// </summary>
		public static string AlertUser_JobRetrievalNoJob {
			get {
				return ResourceManager.GetString("AlertUser_JobRetrievalNoJob", resourceCulture);
			}
		}
		
		/// <summary>
		///   Recherche une chaîne localisée semblable à Job processor counter was not found on device {0}.
		/// </summary>
		public static string AlertUser_JobRetrievalNoJobCounter {
			get {
				return ResourceManager.GetString("AlertUser_JobRetrievalNoJobCounter", resourceCulture);
			}
		}
		
		/// <summary>
		///   Recherche une chaîne localisée semblable à New job found on device {0} cannot all be sent to cloud..
		/// </summary>
		public static string AlertUser_JobRetrievalPartial {
			get {
				return ResourceManager.GetString("AlertUser_JobRetrievalPartial", resourceCulture);
			}
		}
		
		/// <summary>
		///   Recherche une chaîne localisée semblable à New job found on device {0} cannot all be retrieved..
		/// </summary>
		public static string AlertUser_JobRetrievalPartialFromDevice {
			get {
				return ResourceManager.GetString("AlertUser_JobRetrievalPartialFromDevice", resourceCulture);
			}
		}
		
		/// <summary>
		///   Recherche une chaîne localisée semblable à Some logs file are missing on device {0}..
		/// </summary>
		public static string AlertUser_JobRetrievalPartialQuarantine {
			get {
				return ResourceManager.GetString("AlertUser_JobRetrievalPartialQuarantine", resourceCulture);
			}
		}
		
		/// <summary>
		///   Recherche une chaîne localisée semblable à New job found on device {0} are all correctly sent to cloud. Mirelor will now be able to process them..
		/// </summary>
		public static string AlertUser_JobRetrievalSuccess {
			get {
				return ResourceManager.GetString("AlertUser_JobRetrievalSuccess", resourceCulture);
			}
		}
		
		/// <summary>
		///   Recherche une chaîne localisée semblable à Mirelor login failed.
		/// </summary>
		public static string AlertUser_LoginFailedMessage {
			get {
				return ResourceManager.GetString("AlertUser_LoginFailedMessage", resourceCulture);
			}
		}
		
		/// <summary>
		///   Recherche une chaîne localisée semblable à Login failed.
		/// </summary>
		public static string AlertUser_LoginFailedTitle {
			get {
				return ResourceManager.GetString("AlertUser_LoginFailedTitle", resourceCulture);
			}
		}
		
		/// <summary>
		///   Recherche une chaîne localisée semblable à Mirelor login successful.
		/// </summary>
		public static string AlertUser_LoginSuccessMessage {
			get {
				return ResourceManager.GetString("AlertUser_LoginSuccessMessage", resourceCulture);
			}
		}
		
		/// <summary>
		///   Recherche une chaîne localisée semblable à Login.
		/// </summary>
		public static string AlertUser_LoginSuccessTitle {
			get {
				return ResourceManager.GetString("AlertUser_LoginSuccessTitle", resourceCulture);
			}
		}
		
		/// <summary>
		///   Recherche une chaîne localisée semblable à Failed to logout. Zalvimex is now in offline mode..
		/// </summary>
		public static string AlertUser_LogoutFailedMessage {
			get {
				return ResourceManager.GetString("AlertUser_LogoutFailedMessage", resourceCulture);
			}
		}
		
		/// <summary>
		///   Recherche une chaîne localisée semblable à Logout failed.
		/// </summary>
		public static string AlertUser_LogoutFailedTitle {
			get {
				return ResourceManager.GetString("AlertUser_LogoutFailedTitle", resourceCulture);
			}
		}
		
		/// <summary>
		///   Recherche une chaîne localisée semblable à You are now disconnected of Mirelor. Zalvimex is now in offline mode..
		/// </summary>
		public static string AlertUser_LogoutSuccessMessage {
			get {
				return ResourceManager.GetString("AlertUser_LogoutSuccessMessage", resourceCulture);
			}
		}
		
		/// <summary>
		///   Recherche une chaîne localisée semblable à Logout.
		/// </summary>
		public static string AlertUser_LogoutSuccessTitle {
			get {
				return ResourceManager.GetString("AlertUser_LogoutSuccessTitle", resourceCulture);
			}
		}
		
		/// <summary>
		///   Recherche une chaîne localisée semblable à Your Mirelor session is expired. Please log out and log in again..
		/// </summary>
		public static string AlertUser_SessionExpiredMessage {
			get {
				return ResourceManager.GetString("AlertUser_SessionExpiredMessage", resourceCulture);
			}
		}
		
		/// <summary>
		///   Recherche une chaîne localisée semblable à Mirelor session expired.
		/// </summary>
		public static string AlertUser_SessionExpiredTitle {
			get {
				return ResourceManager.GetString("AlertUser_SessionExpiredTitle", resourceCulture);
			}
		}

        public static string AlertUser_NewZalvimexVersionAvailableActionTitle {
            get {
                return ResourceManager.GetString("AlertUser_NewZalvimexVersionAvailableActionTitle", resourceCulture);
            }
        }

        public static string AlertUser_NewZalvimexVersionAvailableMessage {
            get {
                return ResourceManager.GetString("AlertUser_NewZalvimexVersionAvailableMessage", resourceCulture);
            }
        }

        public static string AlertUser_NewZalvimexVersionAvailableTitle {
            get {
                return ResourceManager.GetString("AlertUser_NewZalvimexVersionAvailableTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unable to authenticate to proxy..
        /// </summary>
        public static string AlertUser_ProxyAuthenticationFailed {
            get {
                return ResourceManager.GetString("AlertUser_ProxyAuthenticationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Zalvimex Authentication Required.
        /// </summary>
        public static string AlertUser_ProxyAuthenticationHeader {
            get {
                return ResourceManager.GetString("AlertUser_ProxyAuthenticationHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Proxy authentication successful.
        /// </summary>
        public static string AlertUser_ProxyAuthenticationSuccess {
            get {
                return ResourceManager.GetString("AlertUser_ProxyAuthenticationSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Failed to connect to Mirelor servers due to proxy configuration. Close this alert and access to proxy configuration..
        /// </summary>
        public static string AlertUser_ProxyConfigurationRequiredMessage {
            get {
                return ResourceManager.GetString("AlertUser_ProxyConfigurationRequiredMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à An error occurred on Mirelor real time servers. Zalvimex will try to automatically reconnect to servers..
        /// </summary>
        public static string AlertUser_RealTimeConnectionClosedMessage {
            get {
                return ResourceManager.GetString("AlertUser_RealTimeConnectionClosedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connection is now restored..
        /// </summary>
        public static string AlertUser_RealTimeConnectionRestoredMessage {
            get {
                return ResourceManager.GetString("AlertUser_RealTimeConnectionRestoredMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mirelor real time connection.
        /// </summary>
        public static string AlertUser_RealTimeConnectionTitle {
            get {
                return ResourceManager.GetString("AlertUser_RealTimeConnectionTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Success.
        /// </summary>
        public static string AlertUser_SendLogsHeader {
            get {
                return ResourceManager.GetString("AlertUser_SendLogsHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Log files are sent to the support team..
        /// </summary>
        public static string AlertUser_SendLogsSuccessMessage {
            get {
                return ResourceManager.GetString("AlertUser_SendLogsSuccessMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à A new database version is available..
        /// </summary>
        public static string AlertUser_UpdateAvailableMessage {
            get {
                return ResourceManager.GetString("AlertUser_UpdateAvailableMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à New version available.
        /// </summary>
        public static string AlertUser_UpdateAvailableTitle {
            get {
                return ResourceManager.GetString("AlertUser_UpdateAvailableTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unable to read update file, it may be corrupted. Retry to sync archive with server..
        /// </summary>
        public static string AlertUser_UpdateCorruptedFileError {
            get {
                return ResourceManager.GetString("AlertUser_UpdateCorruptedFileError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à An update is already in progress!.
        /// </summary>
        public static string AlertUser_UpdateInProgressMessage {
            get {
                return ResourceManager.GetString("AlertUser_UpdateInProgressMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Warning.
        /// </summary>
        public static string AlertUser_UpdateInProgressTitle {
            get {
                return ResourceManager.GetString("AlertUser_UpdateInProgressTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à change serial number.
        /// </summary>
        public static string BackgroundTaskType_ChangeSerialNumber {
            get {
                return ResourceManager.GetString("BackgroundTaskType_ChangeSerialNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à checking ready status.
        /// </summary>
        public static string BackgroundTaskType_CheckReadyStatus {
            get {
                return ResourceManager.GetString("BackgroundTaskType_CheckReadyStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à synchronizing device.
        /// </summary>
        public static string BackgroundTaskType_SynchronizeDevice {
            get {
                return ResourceManager.GetString("BackgroundTaskType_SynchronizeDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à synchronizing jobs.
        /// </summary>
        public static string BackgroundTaskType_SynchronizeJobs {
            get {
                return ResourceManager.GetString("BackgroundTaskType_SynchronizeJobs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à executing raw Modbus command.
        /// </summary>
        public static string BackgroundTaskType_ExecuteRawModbusCommand {
            get {
                return ResourceManager.GetString("BackgroundTaskType_ExecuteRawModbusCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à restarting in application mode.
        /// </summary>
        public static string BackgroundTaskType_RestartInApplicationMode {
            get {
                return ResourceManager.GetString("BackgroundTaskType_RestartInApplicationMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à restarting in boot mode.
        /// </summary>
        public static string BackgroundTaskType_RestartInBootMode {
            get {
                return ResourceManager.GetString("BackgroundTaskType_RestartInBootMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à synchronizing graphs.
        /// </summary>
        public static string BackgroundTaskType_SynchronizeGraphs {
            get {
                return ResourceManager.GetString("BackgroundTaskType_SynchronizeGraphs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à updating device.
        /// </summary>
        public static string BackgroundTaskType_UpdateDevice {
            get {
                return ResourceManager.GetString("BackgroundTaskType_UpdateDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cancel.
        /// </summary>
        public static string Button_cancel {
            get {
                return ResourceManager.GetString("Button_cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Confirm.
        /// </summary>
        public static string Button_confirm {
            get {
                return ResourceManager.GetString("Button_confirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Save changes.
        /// </summary>
        public static string Button_save_changes {
            get {
                return ResourceManager.GetString("Button_save_changes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Send logs to support team.
        /// </summary>
        public static string Button_send_logs {
            get {
                return ResourceManager.GetString("Button_send_logs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à days left.
        /// </summary>
        public static string Calibration_days_left {
            get {
                return ResourceManager.GetString("Calibration_days_left", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Calibration expired.
        /// </summary>
        public static string Calibration_expired {
            get {
                return ResourceManager.GetString("Calibration_expired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Attempting to connect in zalvimex mode: {0} out of {1}.
        /// </summary>
        public static string CheckReadyDevice_AttemptZalvimexModeCount {
            get {
                return ResourceManager.GetString("CheckReadyDevice_AttemptZalvimexModeCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à No device connected.
        /// </summary>
        public static string Connected_devices_no_device {
            get {
                return ResourceManager.GetString("Connected_devices_no_device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connect a device to start managing it.
        /// </summary>
        public static string Connected_devices_no_device_hint {
            get {
                return ResourceManager.GetString("Connected_devices_no_device_hint", resourceCulture);
            }
        }

        /// <summary>
        /// La traduction en langue neutre 'Loading zalvimex...'.
        /// </summary>
        public static string Loading_zalvimex {
            get {
                return ResourceManager.GetString("Loading_zalvimex", resourceCulture);
            }
        }

        /// <summary>
        /// La traduction en langue neutre 'Open in Mirelor?'.
        /// </summary>
        public static string Mirelor_open_series_confirm {
            get {
                return ResourceManager.GetString("Mirelor_open_series_confirm", resourceCulture);
            }
        }

        /// <summary>
        /// La traduction en langue neutre 'Open jobs for this device in Mirelor? This will close Zalvimex.'.
        /// </summary>
        public static string Mirelor_open_jobs_confirm {
            get {
                return ResourceManager.GetString("Mirelor_open_jobs_confirm", resourceCulture);
            }
        }

		/// <summary>
		///   Recherche une chaîne localisée semblable à Connected devices.
		/// </summary>
		public static string Connected_devices_section_title {
            get {
                return ResourceManager.GetString("Connected_devices_section_title", resourceCulture);
            }
        }

        public static string Device_open_in_mirelor {
            get {
                return ResourceManager.GetString("Device_open_in_mirelor", resourceCulture);
            }
        }

        public static string Card_label_software {
            get {
                return ResourceManager.GetString("Card_label_software", resourceCulture);
            }
        }

        public static string Card_label_database {
            get {
                return ResourceManager.GetString("Card_label_database", resourceCulture);
            }
        }

        public static string Card_action_update {
            get {
                return ResourceManager.GetString("Card_action_update", resourceCulture);
            }
        }

        public static string Card_action_calibration {
            get {
                return ResourceManager.GetString("Card_action_calibration", resourceCulture);
            }
        }

        public static string Card_action_settings {
            get {
                return ResourceManager.GetString("Card_action_settings", resourceCulture);
            }
        }

        public static string Card_action_eject {
            get {
                return ResourceManager.GetString("Card_action_eject", resourceCulture);
            }
        }

        public static string Card_calibration_days_left {
            get {
                return ResourceManager.GetString("Card_calibration_days_left", resourceCulture);
            }
        }

        public static string Card_previous {
            get {
                return ResourceManager.GetString("Card_previous", resourceCulture);
            }
        }

        public static string Card_next {
            get {
                return ResourceManager.GetString("Card_next", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Update Available.
        /// </summary>
        public static string Connected_devices_update_available {
            get {
                return ResourceManager.GetString("Connected_devices_update_available", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Exit.
        /// </summary>
        public static string ContextMenu_Exit {
            get {
                return ResourceManager.GetString("ContextMenu_Exit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Login.
        /// </summary>
        public static string ContextMenu_Login {
            get {
                return ResourceManager.GetString("ContextMenu_Login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Logout.
        /// </summary>
        public static string ContextMenu_Logout {
            get {
                return ResourceManager.GetString("ContextMenu_Logout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Settings.
        /// </summary>
        public static string ContextMenu_Settings {
            get {
                return ResourceManager.GetString("ContextMenu_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Copy to clipboard.
        /// </summary>
        public static string Copy_to_clipboard {
            get {
                return ResourceManager.GetString("Copy_to_clipboard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Copied.
        /// </summary>
        public static string Copy_to_clipboard_confirmation {
            get {
                return ResourceManager.GetString("Copy_to_clipboard_confirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Entering in Application mode.
        ///
        ///Please wait a moment..
        /// </summary>
        public static string Device_EnteringApplicationMode {
            get {
                return ResourceManager.GetString("Device_EnteringApplicationMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Entering in Boot mode.
        ///
        ///Please wait a moment..
        /// </summary>
        public static string Device_EnteringBootMode {
            get {
                return ResourceManager.GetString("Device_EnteringBootMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à no settings.
        /// </summary>
        public static string Device_settings_no_settings {
            get {
                return ResourceManager.GetString("Device_settings_no_settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Wifi channel.
        /// </summary>
        public static string Device_settings_wifi_channel {
            get {
                return ResourceManager.GetString("Device_settings_wifi_channel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Waiting for device to reconnect.
        /// </summary>
        public static string Device_WaitingDeviceToReconnect {
            get {
                return ResourceManager.GetString("Device_WaitingDeviceToReconnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cannot start jobs background task, another one is already in progress.
        /// </summary>
        public static string DeviceBackgroundTask_CannotStartJobsTaskAnotherOneIsRunning {
            get {
                return ResourceManager.GetString("DeviceBackgroundTask_CannotStartJobsTaskAnotherOneIsRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cannot start ready status background task, another one is already in progress.
        /// </summary>
        public static string DeviceBackgroundTask_CannotStartReadyTaskAnotherOneIsRunning {
            get {
                return ResourceManager.GetString("DeviceBackgroundTask_CannotStartReadyTaskAnotherOneIsRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cannot start device update background task, another one is already in progress.
        /// </summary>
        public static string DeviceBackgroundTask_CannotStartUpdateTaskAnotherOneIsRunning {
            get {
                return ResourceManager.GetString("DeviceBackgroundTask_CannotStartUpdateTaskAnotherOneIsRunning", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Language.
        /// </summary>
        public static string General_settings_language {
            get {
                return ResourceManager.GetString("General_settings_language", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à System notifications.
        /// </summary>
        public static string General_settings_notifications {
            get {
                return ResourceManager.GetString("General_settings_notifications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Start with Windows.
        /// </summary>
        public static string General_settings_start_with_windows {
            get {
                return ResourceManager.GetString("General_settings_start_with_windows", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à General.
        /// </summary>
        public static string General_settings_tab_header {
            get {
                return ResourceManager.GetString("General_settings_tab_header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Theme.
        /// </summary>
        public static string General_settings_theme {
            get {
                return ResourceManager.GetString("General_settings_theme", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Devices display.
        /// </summary>
        public static string General_settings_devices_display {
            get {
                return ResourceManager.GetString("General_settings_devices_display", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à List view.
        /// </summary>
        public static string Devices_display_synthetic {
            get {
                return ResourceManager.GetString("Devices_display_synthetic", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cards.
        /// </summary>
        public static string Devices_display_cards {
            get {
                return ResourceManager.GetString("Devices_display_cards", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Same information, one device per line.
        /// </summary>
        public static string General_settings_devices_display_synthetic_hint {
            get {
                return ResourceManager.GetString("General_settings_devices_display_synthetic_hint", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Larger rounded rectangle with icons and indicators.
        /// </summary>
        public static string General_settings_devices_display_cards_hint {
            get {
                return ResourceManager.GetString("General_settings_devices_display_cards_hint", resourceCulture);
            }
        }

        public static string Job_settings_remove_jobs_after_sync {
            get {
                return ResourceManager.GetString("Job_settings_remove_jobs_after_sync", resourceCulture);
            }
        }

        public static string Job_settings_tab_header {
            get {
                return ResourceManager.GetString("Job_settings_tab_header", resourceCulture);
            }
        }

        public static string JobRetrieval_DeviceCleanup {
            get {
                return ResourceManager.GetString("JobRetrieval_DeviceCleanup", resourceCulture);
            }
        }

        public static string JobRetrieval_DevicePartialCleanup {
            get {
                return ResourceManager.GetString("JobRetrieval_DevicePartialCleanup", resourceCulture);
            }
        }

        public static string JobRetrieval_LocalJobFilesDirectoryCleanup {
            get {
                return ResourceManager.GetString("JobRetrieval_LocalJobFilesDirectoryCleanup", resourceCulture);
            }
        }

        public static string JobRetrieval_RetrieveJobFIleCompleted {
            get {
                return ResourceManager.GetString("JobRetrieval_RetrieveJobFIleCompleted", resourceCulture);
            }
        }

        public static string JobRetrieval_RetrieveJobFIleProgress {
            get {
                return ResourceManager.GetString("JobRetrieval_RetrieveJobFIleProgress", resourceCulture);
            }
        }

        public static string JobRetrieval_RetrieveJobFilesCount {
            get {
                return ResourceManager.GetString("JobRetrieval_RetrieveJobFilesCount", resourceCulture);
            }
        }

        public static string JobRetrieval_RetrieveJobFIleStart {
            get {
                return ResourceManager.GetString("JobRetrieval_RetrieveJobFIleStart", resourceCulture);
            }
        }

        public static string JobRetrieval_SendingJobsToServer {
            get {
                return ResourceManager.GetString("JobRetrieval_SendingJobsToServer", resourceCulture);
            }
        }

        public static string JobRetrieval_SendingJobsToServerBulk {
            get {
                return ResourceManager.GetString("JobRetrieval_SendingJobsToServerBulk", resourceCulture);
            }
        }

        public static string JobRetrieval_StartJobRetrievalProcess {
            get {
                return ResourceManager.GetString("JobRetrieval_StartJobRetrievalProcess", resourceCulture);
            }
        }

        public static string Jobs_button_generate_CSV {
            get {
                return ResourceManager.GetString("Jobs_button_generate_CSV", resourceCulture);
            }
        }

        public static string Jobs_settings_button_browse {
            get {
                return ResourceManager.GetString("Jobs_settings_button_browse", resourceCulture);
            }
        }

        public static string Jobs_settings_path_to_archive {
            get {
                return ResourceManager.GetString("Jobs_settings_path_to_archive", resourceCulture);
            }
        }

        public static string Jobs_settings_save_jobs_to_archive {
            get {
                return ResourceManager.GetString("Jobs_settings_save_jobs_to_archive", resourceCulture);
            }
        }

        public static string Logging_settings_activate_debug_mode {
            get {
                return ResourceManager.GetString("Logging_settings_activate_debug_mode", resourceCulture);
            }
        }

        public static string Logging_settings_tab_header {
            get {
                return ResourceManager.GetString("Logging_settings_tab_header", resourceCulture);
            }
        }

        public static string Login_button {
            get {
                return ResourceManager.GetString("Login_button", resourceCulture);
            }
        }

        public static string Login_callback_close_tab {
            get {
                return ResourceManager.GetString("Login_callback_close_tab", resourceCulture);
            }
        }

        public static string Login_callback_error {
            get {
                return ResourceManager.GetString("Login_callback_error", resourceCulture);
            }
        }

        public static string Login_callback_expired {
            get {
                return ResourceManager.GetString("Login_callback_expired", resourceCulture);
            }
        }

        public static string Login_callback_expired_retry {
            get {
                return ResourceManager.GetString("Login_callback_expired_retry", resourceCulture);
            }
        }

        public static string Login_callback_success {
            get {
                return ResourceManager.GetString("Login_callback_success", resourceCulture);
            }
        }

        public static string Login_create_an_account {
            get {
                return ResourceManager.GetString("Login_create_an_account", resourceCulture);
            }
        }

        public static string Login_reset_password {
            get {
                return ResourceManager.GetString("Login_reset_password", resourceCulture);
            }
        }

        public static string Logs_FailedToSendPrincipalFileNotFound {
            get {
                return ResourceManager.GetString("Logs_FailedToSendPrincipalFileNotFound", resourceCulture);
            }
        }

        public static string Logs_sent {
            get {
                return ResourceManager.GetString("Logs_sent", resourceCulture);
            }
        }

        public static string Navigation_exit {
            get {
                return ResourceManager.GetString("Navigation_exit", resourceCulture);
            }
        }

        public static string Navigation_jobs {
            get {
                return ResourceManager.GetString("Navigation_jobs", resourceCulture);
            }
        }

        public static string Navigation_log_out {
            get {
                return ResourceManager.GetString("Navigation_log_out", resourceCulture);
            }
        }

        public static string Navigation_profile {
            get {
                return ResourceManager.GetString("Navigation_profile", resourceCulture);
            }
        }

        public static string Nav_my_series {
            get {
                return ResourceManager.GetString("Nav_my_series", resourceCulture);
            }
        }

        public static string Nav_authenticate {
            get {
                return ResourceManager.GetString("Nav_authenticate", resourceCulture);
            }
        }

        public static string Navigation_settings {
            get {
                return ResourceManager.GetString("Navigation_settings", resourceCulture);
            }
        }

        public static string Navigation_welcome_username {
            get {
                return ResourceManager.GetString("Navigation_welcome_username", resourceCulture);
            }
        }

        public static string Open_device_settings {
            get {
                return ResourceManager.GetString("Open_device_settings", resourceCulture);
            }
        }

        public static string Open_Telnevan_Website {
            get {
                return ResourceManager.GetString("Open_Telnevan_Website", resourceCulture);
            }
        }

        public static string Zalvimex_environment {
            get {
                return ResourceManager.GetString("Zalvimex_environment", resourceCulture);
            }
        }

        public static string Proxy_authentication_required {
            get {
                return ResourceManager.GetString("Proxy_authentication_required", resourceCulture);
            }
        }

        public static string Proxy_settings_password {
            get {
                return ResourceManager.GetString("Proxy_settings_password", resourceCulture);
            }
        }

        public static string Proxy_settings_tab_header {
            get {
                return ResourceManager.GetString("Proxy_settings_tab_header", resourceCulture);
            }
        }

        public static string Proxy_settings_username {
            get {
                return ResourceManager.GetString("Proxy_settings_username", resourceCulture);
            }
        }

        public static string Proxy_sign_in {
            get {
                return ResourceManager.GetString("Proxy_sign_in", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Remove from synchronization.
        /// </summary>
        public static string Remove_device {
            get {
                return ResourceManager.GetString("Remove_device", resourceCulture);
            }
        }

        public static string Settings_information_current_version {
            get {
                return ResourceManager.GetString("Settings_information_current_version", resourceCulture);
            }
        }

        public static string Settings_information_environment {
            get {
                return ResourceManager.GetString("Settings_information_environment", resourceCulture);
            }
        }

        public static string Settings_information_not_authenticated {
            get {
                return ResourceManager.GetString("Settings_information_not_authenticated", resourceCulture);
            }
        }

        public static string Settings_information_OUID {
            get {
                return ResourceManager.GetString("Settings_information_OUID", resourceCulture);
            }
        }

        public static string Settings_information_section_title {
            get {
                return ResourceManager.GetString("Settings_information_section_title", resourceCulture);
            }
        }

        public static string Settings_information_user {
            get {
                return ResourceManager.GetString("Settings_information_user", resourceCulture);
            }
        }

        public static string Settings_saved {
            get {
                return ResourceManager.GetString("Settings_saved", resourceCulture);
            }
        }

        public static string Settings_section_title {
            get {
                return ResourceManager.GetString("Settings_section_title", resourceCulture);
            }
        }

        public static string SynchronizeDevice_RetrieveDatabaseVersion {
            get {
                return ResourceManager.GetString("SynchronizeDevice_RetrieveDatabaseVersion", resourceCulture);
            }
        }

        public static string SynchronizeDevice_RetrieveSoftwareVersion {
            get {
                return ResourceManager.GetString("SynchronizeDevice_RetrieveSoftwareVersion", resourceCulture);
            }
        }

        public static string SynchronizeDevice_RetrieveUsageStatistics {
            get {
                return ResourceManager.GetString("SynchronizeDevice_RetrieveUsageStatistics", resourceCulture);
            }
        }

        public static string SynchronizeDevice_SendDataToCloud {
            get {
                return ResourceManager.GetString("SynchronizeDevice_SendDataToCloud", resourceCulture);
            }
        }

        public static string SynchronizeDevice_SetAvailableUpdate {
            get {
                return ResourceManager.GetString("SynchronizeDevice_SetAvailableUpdate", resourceCulture);
            }
        }

        public static string SynchronizeDevice_SetSynchronizationDate {
            get {
                return ResourceManager.GetString("SynchronizeDevice_SetSynchronizationDate", resourceCulture);
            }
        }

        public static string SynchronizeDevice_SetValidityDates {
            get {
                return ResourceManager.GetString("SynchronizeDevice_SetValidityDates", resourceCulture);
            }
        }

        public static string Theme_mirelor {
            get {
                return ResourceManager.GetString("Theme_mirelor", resourceCulture);
            }
        }

        public static string Theme_dark {
            get {
                return ResourceManager.GetString("Theme_dark", resourceCulture);
            }
        }

        public static string Theme_light {
            get {
                return ResourceManager.GetString("Theme_light", resourceCulture);
            }
        }

        public static string Update_DatabaseUpdateSuccess {
            get {
                return ResourceManager.GetString("Update_DatabaseUpdateSuccess", resourceCulture);
            }
        }

        public static string Update_device {
            get {
                return ResourceManager.GetString("Update_device", resourceCulture);
            }
        }

        public static string Update_DeviceWasUpdated {
            get {
                return ResourceManager.GetString("Update_DeviceWasUpdated", resourceCulture);
            }
        }

        public static string Update_DownloadingFileTo {
            get {
                return ResourceManager.GetString("Update_DownloadingFileTo", resourceCulture);
            }
        }

        public static string Update_FailedToDownloadUpdates {
            get {
                return ResourceManager.GetString("Update_FailedToDownloadUpdates", resourceCulture);
            }
        }

        public static string Update_ReportWriteMemoryZoneProgress {
            get {
                return ResourceManager.GetString("Update_ReportWriteMemoryZoneProgress", resourceCulture);
            }
        }

        public static string Update_RetrieveFileMemoryZones {
            get {
                return ResourceManager.GetString("Update_RetrieveFileMemoryZones", resourceCulture);
            }
        }

        public static string Update_SoftwareUpdateSuccess {
            get {
                return ResourceManager.GetString("Update_SoftwareUpdateSuccess", resourceCulture);
            }
        }

        public static string Update_ValidateDatabaseInstallation {
            get {
                return ResourceManager.GetString("Update_ValidateDatabaseInstallation", resourceCulture);
            }
        }

        public static string Warning_NoCompatibleApp_Header {
            get {
                return ResourceManager.GetString("Warning_NoCompatibleApp_Header", resourceCulture);
            }
        }

        public static string Warning_PleaseUseThisURL {
            get {
                return ResourceManager.GetString("Warning_PleaseUseThisURL", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mirelor recognized.
        /// </summary>
        public static string Device_status_mirelor_recognized {
            get {
                return ResourceManager.GetString("Device_status_mirelor_recognized", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mirelor unknown.
        /// </summary>
        public static string Device_status_mirelor_unknown {
            get {
                return ResourceManager.GetString("Device_status_mirelor_unknown", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Up to date.
        /// </summary>
        public static string Device_status_up_to_date {
            get {
                return ResourceManager.GetString("Device_status_up_to_date", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Update available.
        /// </summary>
        public static string Device_status_update_available {
            get {
                return ResourceManager.GetString("Device_status_update_available", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ask for calibration.
        /// </summary>
        public static string Request_calibration {
            get {
                return ResourceManager.GetString("Request_calibration", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Save.
        /// </summary>
		public static string Button_save {
            get {
                return ResourceManager.GetString("Button_save", resourceCulture);
            }
        }

		public static string Settings_unsaved_changes {
			get {
				return ResourceManager.GetString("Settings_unsaved_changes", resourceCulture);
			}
		}

		public static string Settings_logs_description {
			get {
				return ResourceManager.GetString("Settings_logs_description", resourceCulture);
			}
		}

		public static string Settings_logs_sending {
			get {
				return ResourceManager.GetString("Settings_logs_sending", resourceCulture);
			}
		}

		public static string Settings_logs_sent {
			get {
				return ResourceManager.GetString("Settings_logs_sent", resourceCulture);
			}
		}

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Please wait until the synchronization with the server is finished before updating Zalvimex.
        ///Once done, please close and restart Zalvimex..
        /// </summary>
        public static string AlertUser_NewZalvimexVersionWaitForDevice {
            get {
                return ResourceManager.GetString("AlertUser_NewZalvimexVersionWaitForDevice", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à File system interface is not found on the device.
        /// </summary>
        public static string AlertUser_GraphRetrievalFSInterfaceNotFound {
            get {
                return ResourceManager.GetString("AlertUser_GraphRetrievalFSInterfaceNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Failed while transmitting graphs.
        /// </summary>
        public static string AlertUser_GraphRetrievalFailedSendingToServer {
            get {
                return ResourceManager.GetString("AlertUser_GraphRetrievalFailedSendingToServer", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Failed while reading graph data files.
        /// </summary>
        public static string AlertUser_GraphRetrievalFailedToReadGraphData {
            get {
                return ResourceManager.GetString("AlertUser_GraphRetrievalFailedToReadGraphData", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Failed while obtaining graph information.
        /// </summary>
        public static string AlertUser_GraphRetrievalFailedToRetrieveGraphInfo {
            get {
                return ResourceManager.GetString("AlertUser_GraphRetrievalFailedToRetrieveGraphInfo", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Failed while trying to select graph folder.
        /// </summary>
        public static string AlertUser_GraphRetrievalFailedToSelectGraph {
            get {
                return ResourceManager.GetString("AlertUser_GraphRetrievalFailedToSelectGraph", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} graph(s) recorded by another device were kept on the device..
        /// </summary>
        public static string AlertUser_GraphRetrievalForeignSerialNumber {
            get {
                return ResourceManager.GetString("AlertUser_GraphRetrievalForeignSerialNumber", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unexpected error occurred while retrieving graphs.
        /// </summary>
        public static string AlertUser_GraphRetrievalGeneralException {
            get {
                return ResourceManager.GetString("AlertUser_GraphRetrievalGeneralException", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Graph folder could not be selected on the device.
        /// </summary>
        public static string AlertUser_GraphRetrievalGraphGroupNotSelected {
            get {
                return ResourceManager.GetString("AlertUser_GraphRetrievalGraphGroupNotSelected", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à The device does not record graphs.
        /// </summary>
        public static string AlertUser_GraphRetrievalGraphInterfaceNotFound {
            get {
                return ResourceManager.GetString("AlertUser_GraphRetrievalGraphInterfaceNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Couldn't find any graph on the device.
        /// </summary>
        public static string AlertUser_GraphRetrievalNoGraph {
            get {
                return ResourceManager.GetString("AlertUser_GraphRetrievalNoGraph", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Graph counter was not found on the device.
        /// </summary>
        public static string AlertUser_GraphRetrievalNoGraphCounter {
            get {
                return ResourceManager.GetString("AlertUser_GraphRetrievalNoGraphCounter", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} graph(s) sent to cloud, {1} could not be sent..
        /// </summary>
        public static string AlertUser_GraphRetrievalPartial {
            get {
                return ResourceManager.GetString("AlertUser_GraphRetrievalPartial", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à New graphs found on the device are all correctly sent to cloud..
        /// </summary>
        public static string AlertUser_GraphRetrievalSuccess {
            get {
                return ResourceManager.GetString("AlertUser_GraphRetrievalSuccess", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Device cleanup.
        /// </summary>
        public static string GraphRetrieval_DeviceCleanup {
            get {
                return ResourceManager.GetString("GraphRetrieval_DeviceCleanup", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Device partial cleanup.
        /// </summary>
        public static string GraphRetrieval_DevicePartialCleanup {
            get {
                return ResourceManager.GetString("GraphRetrieval_DevicePartialCleanup", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Local graph files directory cleanup.
        /// </summary>
        public static string GraphRetrieval_LocalGraphFilesDirectoryCleanup {
            get {
                return ResourceManager.GetString("GraphRetrieval_LocalGraphFilesDirectoryCleanup", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Retrieve graph file completed.
        /// </summary>
        public static string GraphRetrieval_RetrieveGraphFileCompleted {
            get {
                return ResourceManager.GetString("GraphRetrieval_RetrieveGraphFileCompleted", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Retrieve graph file progress.
        /// </summary>
        public static string GraphRetrieval_RetrieveGraphFileProgress {
            get {
                return ResourceManager.GetString("GraphRetrieval_RetrieveGraphFileProgress", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Retrieve graph file start.
        /// </summary>
        public static string GraphRetrieval_RetrieveGraphFileStart {
            get {
                return ResourceManager.GetString("GraphRetrieval_RetrieveGraphFileStart", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Retrieve graph files count.
        /// </summary>
        public static string GraphRetrieval_RetrieveGraphFilesCount {
            get {
                return ResourceManager.GetString("GraphRetrieval_RetrieveGraphFilesCount", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Start graph retrieval process.
        /// </summary>
        public static string GraphRetrieval_StartGraphRetrievalProcess {
            get {
                return ResourceManager.GetString("GraphRetrieval_StartGraphRetrievalProcess", resourceCulture);
            }
        }
    }
}
