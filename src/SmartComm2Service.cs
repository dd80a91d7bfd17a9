/*
 * Extends SC2CoreService with three jobs: building card preview images for the current device
 * group and print side, reopening a printer chosen by model name from positional JSON arguments,
 * and sending fixed fan-off commands. The three open methods run the same sequence. Each reads
 * optional arguments with defaults, closes any open device (net server first), resets DeviceCtx,
 * looks up a target device and may stop when none matches. It then opens the device, reads its
 * info, refreshes printer info, derives the connection type, marks the state Opened and writes a
 * summary into console_msg. They differ only in which lookup parameter and which open call they
 * use.
 */
using System.Drawing;

using SC2;
using static SC2.CSC2;

namespace TelriRio
{
	public class SmartComm2Service : SC2CoreService
	{
		/// <summary>
		/// Always returns a two-slot array, index 0 for the front image and index 1 for the back. A
		/// slot stays null when its side is not requested or GetPreviewBitmap fails. console_error
		/// is cleared after each successful side; otherwise it keeps whatever GetPreviewBitmap or
		/// this method wrote.
		/// </summary>
		public Bitmap[] GetPreviewBitmaps(ref string console_error)
		{
			Bitmap[] bitmaps = new Bitmap[2];
			// One local serves as the ref target for both sides, so each successful call copies
			// the reference into its slot before the next call reuses the local.
			Bitmap bitmap = null;

			// Each device-group case treats Front as single-sided and one other PrintSide value as
			// two-sided; any other PrintSide only sets a group-specific message and leaves both
			// slots null.
			switch (DeviceCtx.DeviceGroup)
			{
				case SMART_DEVGROUP.GROUP_SMART31:
				case SMART_DEVGROUP.GROUP_SMART51:
					if (DeviceCtx.PrintSide == (int)PrintSide.Front)
					{
						if (GetPreviewBitmap((int)CPSINFO.Side.Front, ref bitmap, ref console_error))
						{
							console_error = "";
							bitmaps[0] = bitmap;
							bitmaps[1] = null;
						}
					}
					else if (DeviceCtx.PrintSide == (int)PrintSide.Duplex)
					{
						// Front and back are fetched independently, so a failed front still lets
						// the back be tried; for example, a failed front and a good back give
						// {null, back}.
						if (GetPreviewBitmap((int)CPSINFO.Side.Front, ref bitmap, ref console_error))
						{
							console_error = "";
							bitmaps[0] = bitmap;
						}
						if (GetPreviewBitmap((int)CPSINFO.Side.Back, ref bitmap, ref console_error))
						{
							console_error = "";
							bitmaps[1] = bitmap;
						}
					}
					else
					{
						console_error = "ShowPreview failed : SMART-51 print side unknown.";
					}
					break;

				case SMART_DEVGROUP.GROUP_SMART81:
				case SMART_DEVGROUP.GROUP_SMART81H:
				case SMART_DEVGROUP.GROUP_SMART81PLUS:
					if (DeviceCtx.PrintSide == (int)PrintSide.Front)
					{
						if (GetPreviewBitmap((int)CPSINFO.Side.Front, ref bitmap, ref console_error))
						{
							console_error = "";
							bitmaps[0] = bitmap;
							bitmaps[1] = null;
						}
					}
					else if (DeviceCtx.PrintSide == (int)PrintSide.Duplex)
					{
						if (GetPreviewBitmap((int)CPSINFO.Side.Front, ref bitmap, ref console_error))
						{
							console_error = "";
							bitmaps[0] = bitmap;
						}
						if (GetPreviewBitmap((int)CPSINFO.Side.Back, ref bitmap, ref console_error))
						{
							console_error = "";
							bitmaps[1] = bitmap;
						}
					}
					else
					{
						console_error = "ShowPreview failed : SMART-81 print side unknown.";
					}
					break;
				case SMART_DEVGROUP.GROUP_SMART30:
				case SMART_DEVGROUP.GROUP_SMART50:
					if (DeviceCtx.PrintSide == (int)PrintSide.Front)
					{
						if (GetPreviewBitmap((int)CPSINFO.Side.Front, ref bitmap, ref console_error))
						{
							console_error = "";
							bitmaps[0] = bitmap;
							bitmaps[1] = null;
						}
					}
					else if (DeviceCtx.PrintSide == (int)PrintSide.FrontAndBack)
					{
						// These groups test for PrintSide.FrontAndBack instead of Duplex, so a
						// Duplex setting on them lands in the unknown-side branch.
						if (GetPreviewBitmap((int)CPSINFO.Side.Front, ref bitmap, ref console_error))
						{
							console_error = "";
							bitmaps[0] = bitmap;
						}
						if (GetPreviewBitmap((int)CPSINFO.Side.Back, ref bitmap, ref console_error))
						{
							console_error = "";
							bitmaps[1] = bitmap;
						}
					}
					else
					{
						console_error = "ShowPreview failed : SMART-50 print side unknown.";
					}
					break;

				case SMART_DEVGROUP.GROUP_SMART32: //52,62
				case SMART_DEVGROUP.GROUP_SMART52:
				case SMART_DEVGROUP.GROUP_SMART62:
					if (DeviceCtx.PrintSide == (int)PrintSide.Front)
					{
						if (GetPreviewBitmap((int)CPSINFO.Side.Front, ref bitmap, ref console_error))
						{
							console_error = "";
							bitmaps[0] = bitmap;
							bitmaps[1] = null;
						}
					}
					else if (DeviceCtx.PrintSide == (int)PrintSide.Duplex)
					{
						if (GetPreviewBitmap((int)CPSINFO.Side.Front, ref bitmap, ref console_error))
						{
							console_error = "";
							bitmaps[0] = bitmap;
						}
						if (GetPreviewBitmap((int)CPSINFO.Side.Back, ref bitmap, ref console_error))
						{
							console_error = "";
							bitmaps[1] = bitmap;
						}
					}
					else
					{
						console_error = "ShowPreview failed : SMART-52 print side unknown.";
					}
					break;

				// Any group not listed above yields two null slots plus this message.
				default:
					console_error = "ShowPreview failed : printer not supported.";
					break;
			}

			// The bitmaps are handed to the caller as they are; this method does not dispose them.
			return bitmaps;
		}

		// for dcl2
		public uint OpenDeviceWithMatchMethod(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
		{
			// Positional arguments are [0] model name (default "SMART-81"), [1] open type (default
			// AUTO_OPEN) and [2] device-change action (default IGNORE). A missing or JSON-null
			// entry keeps its default, while a present entry of the wrong JSON kind makes its
			// explicit cast throw. func_args itself must be non-null because Count is read
			// unconditionally.
			uint err_code = 0;
			int argc = func_args.Count;

			string model_name = "SMART-81";
			int open_type = (int)DEIVCECONNECTION.AUTO_OPEN;

			int device_change_action = (int)DEVICE_CHANGE_ACTION.IGNORE;

			if (argc > 0 && (func_args[0] != null))
			{
				model_name = (string)(func_args[0]);
			}

			if (argc > 1 && (func_args[1] != null))
			{
				open_type = (int)func_args[1];
			}

			if (argc > 2 && (func_args[2] != null))
			{
				device_change_action = (int)func_args[2];
			}

			err_code = 0;
			// An already open device is closed first, with a still-connected net server shut down
			// before the device handle.
			if (IsDeviceOpened())
			{
				if (!IsNetServerDisconnected())
				{
					CloseNetServer();
				}
				err_code = smart.DCLCloseDevice();
				SetDeviceState(DeviceState.Closed);
			}

			// initialize DeviceInfo state
			DeviceCtx.Reset();

			// prepare target device info,
			PRINTERITEM target_device;
			// The out parameter is always assigned, so its desc and pid are copied into DeviceCtx
			// even when is_found is false.
			var is_found = GetTargetDevice(model_name, open_type, out target_device, ref console_msg);
			DeviceCtx.DeviceDescription = target_device.desc;
			DeviceCtx.Pid = target_device.pid;
			DeviceCtx.DeviceGroup = smart.GetDeviceGroup(target_device.pid);
			// Only RETURN_ERROR stops on a failed match. With the default IGNORE, the code opens
			// whatever description the lookup returned, which can be another model and is reported
			// as DEVICE CHANGED below.
			if (device_change_action == (int)DEVICE_CHANGE_ACTION.RETURN_ERROR)
			{
				if (!is_found)
				{
					console_msg = "failed : Can't Find Matching Device!";
					return (uint)eDCLREPLY.DCL_E_UNKNOWN;
				}
			}

			// try to open device.
			err_code = smart.OpenDevice(DeviceCtx.DeviceDescription);
			// On failure, DeviceCtx still holds the description, pid and group taken from the
			// lookup, and the state is not set to Opened.
			if (err_code != 0)
			{
				// if error then, retain device state
				console_msg = "failed";
				return err_code;
			}

			PRINTERINFO target_info = new PRINTERINFO();
			smart.GetDeviceInfo(ref target_info, DeviceCtx.DeviceDescription);

			// after opened, refresh DeviceCtx state.
			RefreshPrinterInfo(DeviceCtx.DeviceDescription);

			// for right connection type : USB or USBNET
			DeviceCtx.Pid = target_info.std.pid;
			// Pid and group are recomputed from the opened device's own info, replacing the values
			// derived from the lookup list.
			DeviceCtx.DeviceGroup = smart.GetDeviceGroup(DeviceCtx.Pid);
			ConnectOption option = ConnectOption.NONE;
			string conn_type = "";
			// Mapping: a USB device type with the bridge flag gives USBNET, a USB device type
			// without it gives USB, and any other device type gives NET. conn_type mirrors the
			// choice for the message.
			if (target_info.std.dev_type == (int)DEVTYPE.DEVTYPE_USB) //0x01
			{
				if (target_info.std.usb.is_bridge) // wired bridge
				{
					option = ConnectOption.USBNET;
					conn_type = "USBNET";
				}
				else
				{
					option = ConnectOption.USB;
					conn_type = "USB";
				}
			}
			else //NET
			{
				option = ConnectOption.NET; //wireless bridge, agnet, device doesn't return connection type flags.
				conn_type = "NET";
			}
			DeviceCtx.ConnectionType = option;

			SetDeviceState(DeviceState.Opened);

			// String.Equals is ordinal and case-sensitive. For example, a request for "SMART-81"
			// that opened "SMART-51" over plain USB yields "SMART-51, USB DEVICE CHANGED! ".
			if (!model_name.Equals(DeviceCtx.DeviceDescription))
			{
				console_msg = $"{DeviceCtx.DeviceDescription}, {conn_type}" + " DEVICE CHANGED! ";
			}
			else
			{
				console_msg = $"{DeviceCtx.DeviceDescription}, {conn_type}";
			}

			// This is the code from OpenDevice, so it is 0 whenever the method reaches this line.
			return err_code;
		}

		/// <summary>
		/// Same flow as OpenDeviceWithMatchMethod, but it takes four arguments: [0] model, [1] open
		/// type (default USB), [2] DCM_USB lookup mode (default polling list) and [3] device-change
		/// action. The lookup uses the DCM_USB mode, and DCLOpenDevice uses open_type.
		/// </summary>
		public uint DCLOpenDeviceWithMatchMethod(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
		{
			uint err_code = 0;
			int argc = func_args.Count;

			string model_name = "SMART-81";
			int open_type = (int)DEIVCECONNECTION.USB;
			int dcm_usb = (int)DCM_USB.DCM_USB_POLLING_LIST;

			int device_change_action = (int)DEVICE_CHANGE_ACTION.IGNORE;

			if (argc > 0 && (func_args[0] != null))
			{
				model_name = (string)(func_args[0]);
			}

			if (argc > 1 && (func_args[1] != null))
			{
				open_type = (int)func_args[1];
			}

			if (argc > 2 && (func_args[2] != null))
			{
				dcm_usb = (int)func_args[2];
			}

			if (argc > 3 && (func_args[3] != null))
			{
				device_change_action = (int)func_args[3];
			}

			err_code = 0;
			if (IsDeviceOpened())
			{
				if (!IsNetServerDisconnected())
				{
					CloseNetServer();
				}
				err_code = smart.DCLCloseDevice();
				SetDeviceState(DeviceState.Closed);
			}

			// initialize DeviceInfo state
			DeviceCtx.Reset();

			// prepare target device info,
			PRINTERITEM target_device;
			// The lookup receives dcm_usb here, while open_type is passed only to the open call.
			var is_found = GetTargetDevice(model_name, dcm_usb, out target_device, ref console_msg);
			DeviceCtx.DeviceDescription = target_device.desc;
			DeviceCtx.Pid = target_device.pid;
			DeviceCtx.DeviceGroup = smart.GetDeviceGroup(target_device.pid);
			if (device_change_action == (int)DEVICE_CHANGE_ACTION.RETURN_ERROR)
			{
				if (!is_found)
				{
					console_msg = "failed : Can't Find Matching Device!";
					return (uint)eDCLREPLY.DCL_E_UNKNOWN;
				}
			}

			// try to open device.
			err_code = smart.DCLOpenDevice(DeviceCtx.DeviceDescription, open_type);
			// A non-zero code from DCLOpenDevice is returned unchanged with console_msg set to
			// "failed".
			if (err_code != 0)
			{
				// if error then, retain device state
				console_msg = "failed";
				return err_code;
			}

			PRINTERINFO target_info = new PRINTERINFO();
			smart.GetDeviceInfo(ref target_info, DeviceCtx.DeviceDescription);

			// after opened, refresh DeviceCtx state.
			RefreshPrinterInfo(DeviceCtx.DeviceDescription);

			// for right connection type : USB or USBNET
			DeviceCtx.Pid = target_info.std.pid;
			DeviceCtx.DeviceGroup = smart.GetDeviceGroup(DeviceCtx.Pid);
			ConnectOption option = ConnectOption.NONE;
			// Uses the same USB/USBNET/NET mapping, but no connection-name string is kept because
			// the message below uses open_type instead.
			if (target_info.std.dev_type == (int)DEVTYPE.DEVTYPE_USB) //0x01
			{
				if (target_info.std.usb.is_bridge) // wired bridge
				{
					option = ConnectOption.USBNET;
				}
				else
				{
					option = ConnectOption.USB;
				}
			}
			else //NET
			{
				option = ConnectOption.NET; //wireless bridge, agnet, device doesn't return connection type flags.
			}
			DeviceCtx.ConnectionType = option;

			SetDeviceState(DeviceState.Opened);

			if (!model_name.Equals(DeviceCtx.DeviceDescription))
			{
				// The message shows the integer open_type that was requested, not the connection
				// type detected above.
				console_msg = $"{DeviceCtx.DeviceDescription}, {open_type}" + " DEVICE CHANGED! ";
			}
			else
			{
				console_msg = $"{DeviceCtx.DeviceDescription}, {open_type}";
			}

			return err_code;
		}

		/// <summary>
		/// Identical to DCLOpenDeviceWithMatchMethod in arguments, defaults and message format;
		/// only the open step differs, calling DCLOpenDevice2Ex.
		/// </summary>
		public uint DCLOpenDeviceExWithMatchMethod(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
		{
			uint err_code = 0;
			int argc = func_args.Count;

			string model_name = "SMART-81";
			int open_type = (int)DEIVCECONNECTION.USB;
			int dcm_usb = (int)DCM_USB.DCM_USB_POLLING_LIST;

			int device_change_action = (int)DEVICE_CHANGE_ACTION.IGNORE;

			if (argc > 0 && (func_args[0] != null))
			{
				model_name = (string)(func_args[0]);
			}

			if (argc > 1 && (func_args[1] != null))
			{
				open_type = (int)func_args[1];
			}

			if (argc > 2 && (func_args[2] != null))
			{
				dcm_usb = (int)func_args[2];
			}

			if (argc > 3 && (func_args[3] != null))
			{
				device_change_action = (int)func_args[3];
			}

			err_code = 0;
			if (IsDeviceOpened())
			{
				if (!IsNetServerDisconnected())
				{
					CloseNetServer();
				}
				err_code = smart.DCLCloseDevice();
				SetDeviceState(DeviceState.Closed);
			}

			// initialize DeviceInfo state
			DeviceCtx.Reset();

			// prepare target device info,
			PRINTERITEM target_device;
			var is_found = GetTargetDevice(model_name, dcm_usb, out target_device, ref console_msg);
			DeviceCtx.DeviceDescription = target_device.desc;
			DeviceCtx.Pid = target_device.pid;
			DeviceCtx.DeviceGroup = smart.GetDeviceGroup(target_device.pid);
			if (device_change_action == (int)DEVICE_CHANGE_ACTION.RETURN_ERROR)
			{
				if (!is_found)
				{
					console_msg = "failed : Can't Find Matching Device!";
					return (uint)eDCLREPLY.DCL_E_UNKNOWN;
				}
			}

			// try to open device.
			err_code = smart.DCLOpenDevice2Ex(DeviceCtx.DeviceDescription, open_type);
			// The DCLOpenDevice2Ex error code goes back to the caller as is.
			if (err_code != 0)
			{
				// if error then, retain device state
				console_msg = "failed";
				return err_code;
			}

			PRINTERINFO target_info = new PRINTERINFO();
			smart.GetDeviceInfo(ref target_info, DeviceCtx.DeviceDescription);

			// after opened, refresh DeviceCtx state.
			RefreshPrinterInfo(DeviceCtx.DeviceDescription);

			// for right connection type : USB or USBNET
			DeviceCtx.Pid = target_info.std.pid;
			DeviceCtx.DeviceGroup = smart.GetDeviceGroup(DeviceCtx.Pid);
			ConnectOption option = ConnectOption.NONE;
			if (target_info.std.dev_type == (int)DEVTYPE.DEVTYPE_USB) //0x01
			{
				if (target_info.std.usb.is_bridge) // wired bridge
				{
					option = ConnectOption.USBNET;
				}
				else
				{
					option = ConnectOption.USB;
				}
			}
			else //NET
			{
				option = ConnectOption.NET; //wireless bridge, agnet, device doesn't return connection type flags.
			}
			DeviceCtx.ConnectionType = option;

			SetDeviceState(DeviceState.Opened);

			if (!model_name.Equals(DeviceCtx.DeviceDescription))
			{
				console_msg = $"{DeviceCtx.DeviceDescription}, {open_type}" + " DEVICE CHANGED! ";
			}
			else
			{
				console_msg = $"{DeviceCtx.DeviceDescription}, {open_type}";
			}

			return err_code;
		}

		// fan 1 Off
		public uint Fan1Off(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
		{
			// func_args is not used. The fixed command buffer goes through CmdSend, and the method
			// returns CmdSend's code on both paths.
			uint err_code = 0;

			byte[] boData =
			{
				0x40, // 64 for write
				0x70, // 112 for Set : fan
				(byte)FAN_NUM.FAN1, // 01 for fan1
				0x00, // 00 for off
				0x00, // 00 reserved
			};

			// The byte count comes from the array itself, so it stays in step with the buffer
			// contents.
			err_code = smart.CmdSend(boData, boData.Length);

			if (err_code == (uint)RESULT.RESULT_SUCCESS)
			{
				console_msg += "OK\n";
			}
			else
			{
				// Text is appended rather than assigned, so messages from earlier calls remain;
				// for example, code 5 adds "failed 0x00000005\n".
				console_msg += $"failed 0x{err_code:X8}\n";
				return err_code;
			}

			return err_code;
		}

		// fan 2 Off
		public uint Fan2Off(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
		{
			// Same as Fan1Off except for the fan-number byte; the result is reported and returned
			// the same way.
			uint err_code = 0;

			byte[] boData =
			{
				0x40, // 64 for write
				0x70, // 112 for Set-Fan
				(byte)FAN_NUM.FAN2, // 02 for fan2
				0x00, // 00 for off
				0x00, // 00 reserved
			};
			err_code = smart.CmdSend(boData, boData.Length);

			if (err_code == (uint)RESULT.RESULT_SUCCESS)
			{
				console_msg += "OK\n";
			}
			else
			{
				console_msg += $"failed 0x{err_code:X8}\n";
				return err_code;
			}

			return err_code;
		}
	}
}
