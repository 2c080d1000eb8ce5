/*
 * Enumerates the int message codes used by the state machine, the master and data layer, and the
 * host. Every member without an initializer is one more than the member before it, counting from
 * Exception = 0, so each value depends on declaration order.
 */
using System;

namespace nRenmenoData
{
	// STATE MACHINE CONTROLLER
	public enum msg: int { Exception = 0,
		
		// Detection
		Detection_Init,
		Detection_Continue,
		Detection_Found_Device_xy,
		Detection_Found_xy_Devices,
		Detection_Found_No_Devices,
		
		// Download
		Download_Start,
		Download_xy,
		Download_failed,
		Download_finished,
		
		// SetParameter
		SetParameter_retry,
		SetParameter_failed,
		SetParameter_abort,
		SetParameter_succeeded,
			
		// GetData
		GetData_failed,
		GetData_succeeded,
		
		/// <summary>
		/// Numbering continues from GetData_succeeded, so inserting a member anywhere above this
		/// line shifts this value and every later one.
		/// </summary>
		Detection_Start_for_xy_devices,
		Detection_Found_total_xy_devices,
		Detection_Found_all_devices,
		Detection_xy_devices_missing,
		Detection_Finished,
		Detection_Download_deviceinfo_type_xy,
		
		SetParameter_Handle_device_xy,
		SetParameter_Read_Values_for_device_xy,
		SetParameter_Read_Values_failed,
		SetParameter_Read_Values_succeeded,
		SetParameter_Finished,
		SetParameter_xy_unknown_device,
		SetParameter_xy_not_online,
		SetParameter_xy_to_ab,
		SetParameter_value_out_of_range_a_to_bc,
			
		Device_Type_has_changed_2,
		Device_comes_online_1,
		Device_goes_offine_1,
		
		Master_Collision_Occured_2,
		Master_Collision_Expired_1,
		Master_Paused_2,

		// Messages of the master and of the data layer
		msgEXCEPTION, msgDEVICE_ONLINE, msgDEVICE_OFFLINE,
		CollisionDetection, MasterCollisionTimeout, CollisionFinished,
		Detection_Device, Download_block,
		Device_detection_started_for_maximal__devices, Detection_test_found__devices_Found, Detection_Search_for__more,
		Verify_device__failed_types_are_ne, GetCInfo__Reading_CInfo_format__,
		SetParameter_for_device___, SetParameter_reading_values_from, SetParameter_failed_because_is_not_in_database,
		SetParameter_failed_because_it_is_not_acce, SetParameter_channel_to_set_is___status, SetParameter_failed__Valid_range_is______,

		// Messages the host (017 cComManager) handles
		DataOut, LineTuningStart, LineTuningEnd, SetChannel, SetTimer, DataRecorded, DataRecordedEnd,
		Detect, DetectDeviceAdd, DetectDone, BinStart, BinDone, BinFail, BinAbortBegin,

		// Names of the host's plant interface (017 DBIF_RenmenoData) for the messages above
		MSG_ERROR = msgEXCEPTION, MSG_DEVICE_COMES_ONLINE = msgDEVICE_ONLINE, MSG_DEVICE_GOES_OFFLINE = msgDEVICE_OFFLINE,
		/// <summary>
		/// These three count on from MSG_DEVICE_GOES_OFFLINE, which equals msgDEVICE_OFFLINE. They
		/// therefore take the same values as CollisionDetection, MasterCollisionTimeout and
		/// CollisionFinished, and the three aliases above add no new values.
		/// </summary>
		MSG_NEW_DEVICE_IN_PLANT, MSG_DEVICE_MISSING, MSG_DEVICE_WITH_WRONG_SN
	}
}
