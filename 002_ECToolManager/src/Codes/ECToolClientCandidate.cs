/*
 * Turns one serial port or TCP link into a registered panel device once that link's controller
 * announces itself. The constructor subscribes to the ZALVEVELComm telegram events and the device
 * manager's panel-disconnect event, and the receive handler copies IDs and descriptions out of
 * matching replies. A beacon starts ConnectionProcess on a task, which runs these steps in order:
 * check the controller ID against the application's, check the 8-panel limit, then send the
 * connect, time, configuration and product requests. The receive handler sets flags under
 * m_objLock and the request methods poll those flags until a deadline. On success the handler
 * reuses or creates an ECToolDevice, binds it to a panel position (adding a database row if the
 * device is new) and calls ContinueConnectProcess.
 */
using System;
using System.Collections.Generic;
using ECToolLibrary;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;


namespace ECToolManager.Codes
{
	public class ECToolClientCandidate
	{
		/// <summary>
		/// Chooses the send routine for every request and, together with m_iTCPNum, which incoming
		/// telegrams this candidate accepts.
		/// </summary>
		public ZALVEVELComm_Type m_CommType;
		/// <summary>
		/// Only the TCP constructor sets this; a serial candidate keeps 0 and never uses it.
		/// </summary>
		public int m_iTCPNum;						// TCP Number ( From Telegram )
		public string m_strMacAddress = "";         // MAC Address ( From Telegram ) 
		public uint m_uControllerID;				    // Controller ID ( From Telegram )
		public uint m_uDeviceID;					    // Device ID ( From Telegram )
		public string m_strControllerName;			    // Controller Name ( From Telegram )
		public string m_strDescription1;			    // Description 1 ( From Telegram )
		public string m_strDescription2;			    // Description 2 ( From Telegram )
		public string m_strModelName;
		public uint m_uWLANPlan;

		/// <summary>
		/// Latch set when a beacon starts ConnectionProcess, so that later beacons do not start a
		/// second run while one is in progress; it is cleared when the run ends or a panel
		/// disconnects.
		/// </summary>
		private bool m_bBeaconReceived;
		private object m_lockBeacon = new object();

		/// <summary>
		/// Error latch that suppresses repeated warning events. 0 means nothing has been reported
		/// yet; a controller mismatch sets it to 1 and a full panel table sets it to the device ID.
		/// ZALVEVELConnected resets it to 0.
		/// </summary>
		private uint m_uPanelCountOverCheck;
		// Object Management
		private int m_iObjNum;					// Own Object Number : Should be unique within all process
		/// <summary>
		/// Static, so it is shared by every instance. Each constructor copies it and then
		/// increments it: the first candidate gets 0, the second 1, and so on.
		/// </summary>
		private static int m_iObjLastNum = 0;			// Newest Object Number generated. / Max value of m_iObjNum
		public string m_strComPort = "";

		// Other Class Object 
		private ZALVEVELComm m_hZALVEVELComm = ZALVEVELComm.GetInstance();
		private ECToolDeviceManager m_hDeviceManager = ECToolDeviceManager.GetInstance();
		private ECToolCommonCommFunctions m_hCommonCommFunctions = ECToolCommonCommFunctions.GetInstance();


		#region Connection Management

		/// <summary>
		/// These flags are written by the receive handler and polled by the request methods; the
		/// Loaded and Connected flags are read under m_objLock.
		/// </summary>
		private bool m_bECToolConnected;
		private bool m_bSystemConfigurationLoaded;
		private bool m_bSystemConfigurationResultOK;
		private bool m_bProductInformationLoaded;
		private bool m_bProductInformationResultOK;

		#endregion

		// Thread
		public object m_obj_IsEnabled = new object();
		/// <summary>
		/// Read through GetEnabled. When false, incoming telegrams are ignored, and
		/// ConfirmConnection and ProductInformationUploadRequest stop waiting early and report
		/// failure.
		/// </summary>
		public bool m_bEnabled = true;
		/// <summary>
		/// Guards the connected and loaded flags that pass between the telegram event thread and
		/// the polling loops.
		/// </summary>
		private object m_objLock = new object();

		// Constructor - Object Number from Serial
		public ECToolClientCandidate(ZALVEVELComm_Type IN_CommType, string IN_strComPort)
		{
			m_CommType = IN_CommType;
			RegisterEvent();
			m_iObjNum = m_iObjLastNum;
			m_iObjLastNum++;
			m_strComPort = IN_strComPort;
		}

		// Constructor - Object Number by Network
		public ECToolClientCandidate(ZALVEVELComm_Type IN_CommType, int IN_iExternalNum)
		{
			m_CommType = IN_CommType;
			m_iTCPNum = IN_iExternalNum;
			RegisterEvent();
			m_iObjNum = m_iObjLastNum;
			m_iObjLastNum++;
		}

		~ECToolClientCandidate()
		{
			UnregisterEvent();
		}

		/// <summary>
		/// Each call adds another subscription to every event, so calling it twice would make each
		/// handler run twice per telegram.
		/// </summary>
		public void RegisterEvent()
		{
			m_bEnabled = true;
			m_bBeaconReceived = false;
			m_hZALVEVELComm.ZALVEVELConnected += ZALVEVELConnected;
			m_hZALVEVELComm.ZALVEVELDisconnected += new ZALVEVELComm.ZALVEVELEventHandler(ZALVEVELDisconnected);
			m_hZALVEVELComm.ZALVEVELTransactionReceived += ZALVEVELTransactionReceived;
			m_hDeviceManager.PanelDisconnectedEvent += new ECToolDeviceManager.ECToolManagerPanelDisconnectedEventHandler(OnPanelDisconnected);
		}

		public void UnregisterEvent()
		{
			m_bEnabled = false;
			m_hZALVEVELComm.ZALVEVELConnected -= ZALVEVELConnected;
			// Removal works with a fresh delegate because delegates compare equal by target object
			// and method.
			m_hZALVEVELComm.ZALVEVELDisconnected -= new ZALVEVELComm.ZALVEVELEventHandler(ZALVEVELDisconnected);
			m_hZALVEVELComm.ZALVEVELTransactionReceived -= ZALVEVELTransactionReceived;
			m_hDeviceManager.PanelDisconnectedEvent -= new ECToolDeviceManager.ECToolManagerPanelDisconnectedEventHandler(OnPanelDisconnected);
		}

		private void ZALVEVELConnected(object o, ZALVEVELEventArgs e)
		{
			// A new link connection re-arms the mismatch and panel-full warnings for the next
			// beacon.
			m_uPanelCountOverCheck = 0;
		}

		private void ZALVEVELDisconnected(object o, ZALVEVELEventArgs args)
		{
		}

		private void OnPanelDisconnected(object obj, ECToolPanelDisconnectedEventArgs arg)
		{
			lock (m_lockBeacon)
			{
				// Clearing the latch lets the next beacon start a fresh ConnectionProcess.
				m_bBeaconReceived = false;
			}
		}
		public bool GetEnabled()
		{
			bool bEnabled;
			lock (m_obj_IsEnabled)
			{
				bEnabled = m_bEnabled;
			}
			return bEnabled;
		}

		private void ZALVEVELTransactionReceived(object o, ZALVEVELEventArgs e)
		{
			if (!GetEnabled()) return;

			// Serial telegrams go to the serial candidate; TCP telegrams only when they come
			// from this candidate's own TCP number.
			if ((e.m_CommType == ZALVEVELComm_Type.Serial && e.m_CommType == m_CommType) || (e.m_CommType == ZALVEVELComm_Type.TCP && e.m_CommType == m_CommType && e.m_iExternalNum == this.m_iTCPNum))
			{
				// These record which reply kinds appear in this batch; the shared connected and
				// loaded flags are set only after every field has been scanned.
				bool bWaitingSystemBeacon = false;
				bool bWaitingSystemConfig = false;
				bool bWaitingProductInformation = false;
				bool bWaitingConnect = false;

				// Each read result is one decoded field, identified by its command, group and
				// field name strings.
				foreach (ECTool_ReadResult hReadResult in e.m_listReadResult)
				{
					if (hReadResult.m_strCommandName == "(ZALVEVEL システム仕様) Beacon")
					{
						bWaitingSystemBeacon = true;
						if (hReadResult.m_strGroupName == "Controller ID")
						{
							if (hReadResult.m_strName == "ID")
							{
								m_uControllerID = hReadResult.m_uData;
							}
						}
						else if (hReadResult.m_strGroupName == "Device handle")
						{
							if (hReadResult.m_strName == "ID")
							{
								m_uDeviceID = hReadResult.m_uData;
							}
						}
					}
					else if (hReadResult.m_strCommandName == "(ZALVEVEL システム仕様) Connect Response")
					{
						bWaitingConnect = true;
					}
					else if (hReadResult.m_strCommandName == "(ZALVEVEL システム仕様) System Configuration Upload Response")
					{
						bWaitingSystemConfig = true;
						// The result-code field must appear earlier in the list than the data
						// fields; otherwise those fields are judged by the OK flag left over from
						// an earlier reply. SystemConfigurationUploadRequest does not clear that
						// flag before sending.
						if (hReadResult.m_strGroupName == "Result of Request")
						{
							if (hReadResult.m_strName == "結果コード")
							{
								if (hReadResult.m_uData == 0)
								{
									m_bSystemConfigurationResultOK = true;
								}
								else
								{
									m_bSystemConfigurationResultOK = false;
								}
							}
						}
						if (m_bSystemConfigurationResultOK)
						{
							if (hReadResult.m_strGroupName == "Controller ID")
							{
								if (hReadResult.m_strName == "ID") m_uControllerID = hReadResult.m_uData;
							}
							else if (hReadResult.m_strGroupName == "Controller Name")
							{
								if (hReadResult.m_strName == "Controller名") m_strControllerName = hReadResult.m_strData;
							}
							else if (hReadResult.m_strGroupName == "Device handle")
							{
								if (hReadResult.m_strName == "ID") m_uDeviceID = hReadResult.m_uData;
								else if (hReadResult.m_strName == "Description 1") m_strDescription1 = hReadResult.m_strData;
								else if (hReadResult.m_strName == "Description 2") m_strDescription2 = hReadResult.m_strData;
							}
						}
					}
					else if (hReadResult.m_strCommandName == "(ZALVEVEL システム仕様) Product Information Upload Response")
					{
						bWaitingProductInformation = true;
						if (hReadResult.m_strGroupName == "Result of Request")
						{
							if (hReadResult.m_strName == "結果コード")
							{
								if (hReadResult.m_uData == 0)
								{
									m_bProductInformationResultOK = true;
								}
								else
								{
									m_bProductInformationResultOK = false;
								}
							}
						}
						// Model name, MAC address and WLAN value are kept only after a result code
						// of 0.
						if (m_bProductInformationResultOK)
						{
							if (hReadResult.m_strGroupName == "Model Name")
							{
								if (hReadResult.m_strName == "型式名")
								{
									m_strModelName = hReadResult.m_strData;
								}
							}
							else if (hReadResult.m_strGroupName == "WLAN I/F Information")
							{
								if (hReadResult.m_strName == "MAC Address")
								{
									m_strMacAddress = hReadResult.m_strData;
								}
								else if (hReadResult.m_strName == "対応規格")
								{
									m_uWLANPlan = hReadResult.m_uData;
								}
							}
						}
					}
				}

				// This runs for every accepted batch, not only beacons, using the IDs stored so
				// far; these are 0 until a beacon or configuration reply fills them.
				m_hDeviceManager.InitTighteningDB(m_uDeviceID, m_uControllerID);

				if (bWaitingSystemBeacon)
				{
					bool sentMessage;
					lock (m_lockBeacon)
					{
						// Reading and setting the latch happen under separate locks, so two
						// beacons handled at the same moment could both see false.
						sentMessage = m_bBeaconReceived;
					}
					if (!sentMessage)
					{
						lock (m_lockBeacon)
						{
							m_bBeaconReceived = true;
						}

						// dispatch module
						Task threadR = new Task(async () =>
						{
							await ConnectionProcess();
							lock (m_lockBeacon)
							{
								m_bBeaconReceived = false;
							}

						});
						threadR.Start();
					}
				}

				if (bWaitingConnect)
				{
					lock (m_objLock)
					{
						m_bECToolConnected = true;
					}
				}

				if (bWaitingSystemConfig)
				{
					lock (m_objLock)
					{
						m_bSystemConfigurationLoaded = true;
					}
				}

				if (bWaitingProductInformation)
				{
					lock (m_objLock)
					{
						m_bProductInformationLoaded = true;
					}
				}
			}
		}

		/// <summary>
		/// Returns false on a controller mismatch, a full panel table or any failed handshake step;
		/// otherwise it returns the result of the device's ContinueConnectProcess.
		/// </summary>
		private async Task<bool> ConnectionProcess()
		{

			// A serial candidate first disconnects a panel that holds the same device ID over TCP,
			// so the device can be rebound to the serial link.
			if (m_CommType == ZALVEVELComm_Type.Serial)
			{
				foreach (var itrData in m_hDeviceManager.m_listPanelData)
				{
					var pDevice = itrData.m_pDevice;
					if (pDevice != null)
					{
						if (pDevice.m_CommType == ZALVEVELComm_Type.TCP && m_uDeviceID == pDevice.m_uDeviceID)
						{
							m_hDeviceManager.Disconnect(itrData.m_iPosition, false, false, false);
							break;
						}
					}
				}
			}
			// A controller ID different from the application's is stored in the manager, and the
			// warning events are raised once. Setting the latch to 1 suppresses them until the
			// link reconnects.
			if (m_uControllerID != m_hDeviceManager.m_uApp_ControllerID)
			{
				m_hDeviceManager.m_uControllerID = m_uControllerID;
				if (m_uPanelCountOverCheck == 0)
				{
					m_hDeviceManager.RaiseCIDMissmatchEvent();
					m_hDeviceManager.RaisePanelPopulateEvent(999);
					m_uPanelCountOverCheck = 1; // if err occurred before, It is available for reconnect
				}
				return false;
			}
			else
			{
				// Panel data is reloaded when it is empty or was loaded for another controller;
				// only the first entry is checked for this.
				if (m_hDeviceManager.m_listPanelData.Count == 0)
				{
					m_hDeviceManager.GetPanelData(m_uControllerID);
				}
				else
				{
					if (m_hDeviceManager.m_listPanelData[0].m_uControllerID != m_uControllerID)
					{
						m_hDeviceManager.GetPanelData(m_uControllerID);
					}
				}

				bool bMatchPanelDBExist = false;
				ECToolDevice pMatchDevice = null;
				var setPanelInUse = new HashSet<int>();
				// This loop collects the positions in use, finds an existing device with the same
				// controller ID, device ID and link type (and stamps its keep-alive time), and
				// notes whether any panel row already holds this device ID.
				foreach (var panel in m_hDeviceManager.m_listPanelData)
				{
					setPanelInUse.Add(panel.m_iPosition);

					foreach (var pDevice in m_hDeviceManager.m_listDevice)
					{
						if (pDevice.m_uControllerID == m_uControllerID & pDevice.m_uDeviceID == m_uDeviceID & pDevice.m_CommType == m_CommType)
						{
							pDevice.m_dt_LastKeepAlive = System.DateTime.Now;
							pMatchDevice = pDevice;
							break;
						}
					}

					if (!bMatchPanelDBExist)
					{
						bMatchPanelDBExist = panel.m_uDeviceID.Equals(m_uDeviceID);
					}
				}

				// Full count of Panel exceed
				if (!bMatchPanelDBExist && m_hDeviceManager.m_listPanelData.Count >= 8)
				{
					if (m_uPanelCountOverCheck == 0)
					{
						m_hDeviceManager.RaisePanelOverEvent();
						m_hDeviceManager.RaisePanelPopulateEvent(999);
					}

					if (m_uPanelCountOverCheck != m_uDeviceID)
					{
						m_uPanelCountOverCheck = m_uDeviceID;
					}
					return false;
				}

				// Try Connecting (BeaconResponse)
				if (!ConfirmConnection())
				{
					if (m_CommType != ZALVEVELComm_Type.Serial)
						UnregisterEvent();
					return false;
				}

				// Send TimeNotification 
				TimeNotification();

				ECToolDevice pDevice2 = null;

				// Get System Configuration
				if (!(SystemConfigurationUploadRequest()))
				{
					if (m_CommType != ZALVEVELComm_Type.Serial)
						UnregisterEvent();
					return false;
				}
				// Get Product Information
				if (!(ProductInformationUploadRequest()))
				{
					if (m_CommType != ZALVEVELComm_Type.Serial)
						UnregisterEvent();
					return false;
				}

				int iTargetPosition = 0;
				if (pDevice2 == null)
				{
					// A serial candidate replaces a USB device that has a different device ID: it
					// disconnects that device's panel, drops it from the device list and clears
					// the manager's reference.
					if (m_CommType == ZALVEVELComm_Type.Serial && m_hDeviceManager.m_pUSBDevice != null)
					{
						foreach (ECToolPanel tmpPanel in m_hDeviceManager.m_listPanelData)
						{
							if (tmpPanel.m_pDevice != null && tmpPanel.m_pDevice == m_hDeviceManager.m_pUSBDevice && m_uDeviceID != m_hDeviceManager.m_pUSBDevice.m_uDeviceID)
							{
								m_hDeviceManager.Disconnect(tmpPanel.m_iPosition, true, false, true);
								m_hDeviceManager.m_listDevice.Remove(m_hDeviceManager.m_pUSBDevice);
								m_hDeviceManager.m_pUSBDevice = null;
							}
						}

					}

					// An existing device object is reused so that panels and lists already
					// pointing to it stay valid.
					if (pMatchDevice == null)
					{
						pMatchDevice = new ECToolDevice();
						this.m_hDeviceManager.m_listDevice.Add(pMatchDevice);
					}
					else
					{
						// A known device stopped listening when its link dropped; it listens on this link again.
						pMatchDevice.RegisterEvent();
					}
					pMatchDevice.m_uApp_DeviceID = m_uDeviceID;
					pMatchDevice.m_uApp_ControllerID = m_uControllerID;
					pMatchDevice.m_uDeviceID = m_uDeviceID;
					pMatchDevice.m_uControllerID = m_uControllerID;
					pMatchDevice.m_strDescription1 = m_strDescription1;
					pMatchDevice.m_strDescription2 = m_strDescription2;
					pMatchDevice.m_strMacAddress = m_strMacAddress;
					pMatchDevice.m_uWLANPlan = m_uWLANPlan;
					pMatchDevice.m_hDeviceManager = m_hDeviceManager;
					pMatchDevice.m_strModelName = m_strModelName;

					if (m_CommType == ZALVEVELComm_Type.TCP)
					{
						pMatchDevice.m_CommType = ZALVEVELComm_Type.TCP;
						pMatchDevice.m_iTCPNum = m_iTCPNum;
					}
					else if (m_CommType == ZALVEVELComm_Type.Serial)
					{
						pMatchDevice.m_CommType = ZALVEVELComm_Type.Serial;
						// The serial device becomes the manager's single USB device.
						m_hDeviceManager.m_pUSBDevice = pMatchDevice;
					}

					pDevice2 = pMatchDevice;

					m_hDeviceManager.SetEcToolManageTable(pMatchDevice.m_uApp_DeviceID, pMatchDevice.m_strDescription1, pMatchDevice.m_strDescription2, pMatchDevice.m_strMacAddress);

					// if its new one, add to list
					if (!bMatchPanelDBExist)
					{
						// Takes the lowest free position from 0 to 7 and stores it 1-based.
						// Example: with positions 0, 1 and 3 in use, position 2 is chosen and
						// POSITION 3 is written. If the insert fails, the next free position is
						// tried; if none succeeds, iTargetPosition stays 0.
						for (int iTargetPos = 0; iTargetPos < 8; iTargetPos++)
						{
							if (!setPanelInUse.Contains(iTargetPos)) // check if that panel is an unused one
							{
								string strCommand = "INSERT INTO `t_panel_setting` (`CONTROLLER_ID`, `DEVICE_ID`, `POSITION`) VALUES (" + pMatchDevice.m_uControllerID + ", " + pMatchDevice.m_uDeviceID + ", " + (iTargetPos + 1) + ");";
								bool bOk = DBManager.DoNonQuery(strCommand);
								if (!bOk)
								{
									continue;
								}

								bMatchPanelDBExist = true;

								// Add
								ECToolPanel pPanel = new ECToolPanel();
								pPanel.m_bConnected = true;
								pPanel.m_iPosition = iTargetPos;
								pPanel.m_uDeviceID = pMatchDevice.m_uApp_DeviceID;
								pPanel.m_uControllerID = pMatchDevice.m_uApp_ControllerID;
								pPanel.m_pDevice = pMatchDevice;
								pPanel.m_pDevice.m_pPanel = pPanel;
								m_hDeviceManager.m_listPanelData.Add(pPanel);
								iTargetPosition = iTargetPos;

								break;
							}
							else
							{
								// A TCP candidate stops listening as soon as it passes an occupied
								// position before finding a free one.
								if (!bMatchPanelDBExist && m_CommType != ZALVEVELComm_Type.Serial)
									UnregisterEvent();
							}
						}
					}
					else // if already exist in DB, activate that one
					{
						// The device's existing panel row is marked connected and keeps its stored
						// position.
						foreach (var panel in m_hDeviceManager.m_listPanelData)
						{
							if (panel.m_uDeviceID == m_uDeviceID)
							{
								panel.m_bConnected = true;
								panel.m_pDevice = pDevice2;
								panel.m_pDevice.m_hDeviceManager = m_hDeviceManager;
								panel.m_pDevice.m_uDeviceID = m_uDeviceID;
								iTargetPosition = panel.m_iPosition;

								panel.m_pDevice.m_pPanel = panel;

								if (m_CommType == ZALVEVELComm_Type.TCP)
								{
									pDevice2.m_CommType = ZALVEVELComm_Type.TCP;
									pDevice2.m_iTCPNum = m_iTCPNum;
								}
								else if (m_CommType == ZALVEVELComm_Type.Serial)
								{
									pDevice2.m_CommType = ZALVEVELComm_Type.Serial;
								}

								break;
							}
						}
					}
				}
				else
				{
					foreach (var panel in m_hDeviceManager.m_listPanelData)
					{
						if (panel.m_uDeviceID == m_uDeviceID)
						{
							panel.m_bConnected = true;
							panel.m_pDevice = pDevice2;
							panel.m_pDevice.m_hDeviceManager = m_hDeviceManager;
							panel.m_pDevice.m_uDeviceID = m_uDeviceID;
							iTargetPosition = panel.m_iPosition;
							panel.m_pDevice.m_pPanel = panel;

							if (m_CommType == ZALVEVELComm_Type.TCP)
							{
								pDevice2.m_CommType = ZALVEVELComm_Type.TCP;
								pDevice2.m_iTCPNum = m_iTCPNum;
							}
							else if (m_CommType == ZALVEVELComm_Type.Serial)
							{
								pDevice2.m_CommType = ZALVEVELComm_Type.Serial;
							}

							break;
						}
					}
				}

				// A TCP candidate stops listening before the handoff, so its handler no longer
				// reacts to this link's telegrams.
				if (m_CommType != ZALVEVELComm_Type.Serial)
					UnregisterEvent();

				// The position passed on is 0-based, as in m_iPosition.
				bool bSuccess = await pDevice2.ContinueConnectProcess(iTargetPosition);

				return bSuccess;
			}
		}

		// For BeaconResponse - Confirm Connection
		public bool ConfirmConnection()
		{
			bool bConfirm = false;
			// Cleared before sending so that an earlier Connect Response is not taken as the reply
			// to this request.
			m_bECToolConnected = false;

			// Sending on its own task lets the polling loop start at once and so catch a quick
			// reply.
			Task threadR = new Task(() =>
			{
				m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Connect Request"][1].List_ItemValue = "3";

				if (m_CommType == ZALVEVELComm_Type.Serial)
				{
					m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) Connect Request");
				}
				else if (m_CommType == ZALVEVELComm_Type.TCP)
				{
					m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL システム仕様) Connect Request");
				}
			});
			threadR.Start();


			Stopwatch _swWaiting = new Stopwatch();
			_swWaiting.Start();
			// Polls roughly every millisecond until the reply arrives, the candidate is disabled,
			// or the deadline passes.
			while (true)
			{
				if (!GetEnabled())
				{
					bConfirm = false;
					break;
				}
				bool bResult = false;
				lock (m_objLock)
				{
					bResult = m_bECToolConnected;
				}

				if (bResult == true)
				{
					bConfirm = true;
					break;
				}
				// The deadline is counted in whole seconds from CommonUtil.g_iTimeoutCount.
				if (_swWaiting.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
				{
					bConfirm = false;
					break;
				}
				Task.Delay(1).Wait();
			}

			return bConfirm; // Success when BeaconResponse was received
		}

		/// <summary>
		/// Fills parameters 3 to 8 with local year, month, day, hour, minute and second, and
		/// parameter 10 with the controller ID. It sends once, waits for no reply, and always
		/// returns true.
		/// </summary>
		public bool TimeNotification()
		{
			DateTime hNow = System.DateTime.Now;
			m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][3].m_uValue = (uint)hNow.Year;
			m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][3].m_bUseRealValue = true;
			m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][4].m_uValue = (uint)hNow.Month;
			m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][4].m_bUseRealValue = true;
			m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][5].m_uValue = (uint)hNow.Day;
			m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][5].m_bUseRealValue = true;
			m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][6].m_uValue = (uint)hNow.Hour;
			m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][6].m_bUseRealValue = true;
			m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][7].m_uValue = (uint)hNow.Minute;
			m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][7].m_bUseRealValue = true;
			m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][8].m_uValue = (uint)hNow.Second;
			m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][8].m_bUseRealValue = true;
			m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][10].m_uValue = m_uControllerID; // DESTINATION ID
			m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][10].m_bUseRealValue = true;
			if (m_CommType == ZALVEVELComm_Type.Serial)
			{
				m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) Time Notification");
			}
			else if (m_CommType == ZALVEVELComm_Type.TCP)
			{
				m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL システム仕様) Time Notification");
			}
			return true;
		}

		/// <summary>
		/// Unlike the other two request methods, this wait does not check GetEnabled, so a disabled
		/// candidate waits out the full timeout.
		/// </summary>
		private bool SystemConfigurationUploadRequest()
		{
			m_bSystemConfigurationLoaded = false;
			Task threadR = new Task(() =>
			{
				if (m_CommType == ZALVEVELComm_Type.Serial)
				{
					m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) System Configuration Upload Request");
				}
				else if (m_CommType == ZALVEVELComm_Type.TCP)
				{
					m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL システム仕様) System Configuration Upload Request");
				}
			});
			threadR.Start();

			Stopwatch _swWaiting = new Stopwatch();
			_swWaiting.Start();
			bool bResult = false;
			while (true)
			{
				lock (m_objLock)
				{
					bResult = m_bSystemConfigurationLoaded;
				}

				if (bResult == true)
				{
					break;
				}
				if (_swWaiting.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
				{
					break;    // Fail because of timeout
				}
				Task.Delay(1).Wait();
			}
			// Success needs both a reply within the deadline and a result code of 0.
			bResult &= m_bSystemConfigurationResultOK;	// Check Result of Request
			return bResult;
		}

		private bool ProductInformationUploadRequest()
		{
			m_bProductInformationLoaded = false;
			// Both flags are cleared so that a reply or OK result from an earlier request cannot
			// count for this one.
			m_bProductInformationResultOK = false;
			Task threadR = new Task(() =>
			{
				if (m_CommType == ZALVEVELComm_Type.Serial)
				{
					m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) Product Information Upload Request");
				}
				else if (m_CommType == ZALVEVELComm_Type.TCP)
				{
					m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL システム仕様) Product Information Upload Request");
				}
			});
			threadR.Start();

			Stopwatch _swWaiting = new Stopwatch();
			_swWaiting.Start();
			bool bResult = false;
			while (true)
			{
				if (!GetEnabled())
				{
					bResult = false;
					break;
				}
				lock (m_objLock)
				{
					bResult = m_bProductInformationLoaded;
				}
				if (bResult == true)
				{
					break;
				}
				if (_swWaiting.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
				{
					break;    // Fail because of Timeout
				}
				Task.Delay(1).Wait();
			}

			bResult &= m_bProductInformationResultOK;	// Check Result of Request
			return bResult;
		}
	}
}
