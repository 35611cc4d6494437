/*
 * Wraps the pen access client so the rest of the program can check for, query and configure
 * attached pens. Each public method looks the pens up again on every call. Most go through
 * getExistingPens, whose PenManager is disposed before the returned pen objects are used. When
 * several pens are present, value-returning methods keep the result from the last pen visited. A
 * PenException other than "pen not connected" is shown in a message box with its stack trace, and
 * the method then returns its default value.
 */
using System;
using System.Collections.Generic;
using Evmetix.Live.PenAccess.Client;
using Evmetix.Live.PenAccess.Common;
using PenException = Evmetix.Live.PenAccess.Client.PenException;

namespace PenFirmwareUpdate {
	class PenControl {
		public PenControl() {
		}

		/// <summary>
		/// Returns the enumerated pens, or an empty array if enumeration throws for any reason. The
		/// manager is disposed in finally, so callers always work with pen objects whose manager is
		/// already gone.
		/// </summary>
		private IPen[] getExistingPens() {
			Dictionary<String, IPen> pens = new Dictionary<String, IPen>();
			PenManager penman = null;

			penman = new PenManager();

			try {
				return penman.EnumeratePens();
			} catch {
				return new IPen[0];
			} finally {
				penman.Dispose();
				penman = null;
				pens.Clear();
				pens = null;
			}
		}

		/// <summary>
		/// Returns true only when enumeration finds at least one pen. Any exception gives false,
		/// including one from the PenManager constructor, which is why penman is null-checked
		/// before disposal.
		/// </summary>
		public bool isConnectionPen() {
			bool _isPenConnected = false;
			PenManager penman = null;

			try {
				penman = new PenManager();
				IPen[] pens = penman.EnumeratePens();

				if (pens.Length > 0) {
					_isPenConnected = true;
				} else {
					_isPenConnected = false;
				}

				return _isPenConnected;
			} catch {
				return false;
			} finally {
				if (penman != null) penman.Dispose();
				penman = null;
			}
		}

		/// <summary>
		/// Pens are first keyed by ID, so a duplicate ID makes Add throw and the method returns
		/// false before any reset. Returns true with no pens at all. If one reset throws after an
		/// earlier one succeeded, the result is false even though some pens were already reset.
		/// </summary>
		public bool penFactoryReset() {
			Dictionary<String, IPen> pens = new Dictionary<String, IPen>();
			IPen[] existing_pens = getExistingPens();

			try {
				foreach (IPen pen in existing_pens) {
					pens.Add(pen.GetId(), pen);
				}

				foreach (KeyValuePair<String, IPen> keyValue in pens) {
					IPenMaintenance pen_maintenance = keyValue.Value.PenMaintenance;
					pen_maintenance.FactoryReset();
				}
			} catch {
				return false;
			} finally {
				pens.Clear();
				pens = null;
				existing_pens = null;
			}

			return true;
		}

		/// <summary>
		/// Returns 0 when no pen is found. On a PenException partway through, it returns the status
		/// of the last pen read before the failure. Other exception types are not caught here and
		/// reach the caller.
		/// </summary>
		public Int32 getBatteryStatus() {
			Int32 _battery_status = 0;
			Dictionary<String, IPen> pens = new Dictionary<String, IPen>();
			IPen[] existing_pens = getExistingPens();

			try {
				foreach (IPen pen in existing_pens) {
					_battery_status = pen.GetBatteryStatus();
				}
			} catch (PenException ex) {
				// PAF_PENNOTCONNECTED is swallowed without a message, so the caller only sees the
				// default value.
				if (ex.ErrorCode != PEN_ERROR.PAF_PENNOTCONNECTED) {
					System.Windows.Forms.MessageBox.Show("Error message:" + System.Environment.NewLine + ex.Message +
						System.Environment.NewLine + System.Environment.NewLine +
						"Stack trace" + System.Environment.NewLine + ex.StackTrace);
				}
			} finally {
				pens.Clear();
				pens = null;
				existing_pens = null;
			}

			return _battery_status;
		}

		public UInt64 getBdaddrFromConnectingPen() {
			UInt64 _boardaddress = 0;

			try {
				IPenProperties pen_properties = getPenProperty();

				if (pen_properties != null) {
					// The address text has its colons stripped and is parsed as hex. For example,
					// "00:1A:7D:DA:71:13" becomes 0x001A7DDA7113. Text that is not hex throws
					// FormatException, which this catch does not handle.
					_boardaddress = Convert.ToUInt64(pen_properties.GetProperty(PropertyID.BOARD_ADDRESS).ToString().Replace(":", ""), 16);
				}

				pen_properties = null;
			} catch (PenException ex) {
				if (ex.ErrorCode != PEN_ERROR.PAF_PENNOTCONNECTED) {
					System.Windows.Forms.MessageBox.Show("Error message:" + System.Environment.NewLine + ex.Message +
						System.Environment.NewLine + System.Environment.NewLine +
						"Stack trace" + System.Environment.NewLine + ex.StackTrace);
				}
			}

			return _boardaddress;
		}

		public string getFirmwareVersionConnectingPen() {
			string _swversion = "0.0.0.0";
			IPen[] existing_pens = getExistingPens();

			try {
				foreach (IPen pen in existing_pens) {
					_swversion = pen.GetFirmareVersion();
				}
			} catch (PenException ex) {
				if (ex.ErrorCode != PEN_ERROR.PAF_PENNOTCONNECTED) {
					System.Windows.Forms.MessageBox.Show("Error message:" + System.Environment.NewLine + ex.Message +
						System.Environment.NewLine + System.Environment.NewLine +
						"Stack trace" + System.Environment.NewLine + ex.StackTrace);
				}
			} finally {
				existing_pens = null;
			}

			return _swversion;
		}

		/// <summary>
		/// Returns an empty string when no pen is found.
		/// </summary>
		public string getPenID() {
			string _id = "";
			IPen[] existing_pens = getExistingPens();

			try {
				foreach (IPen pen in existing_pens) {
					_id = pen.GetId();
				}
			} catch (PenException ex) {
				if (ex.ErrorCode != PEN_ERROR.PAF_PENNOTCONNECTED) {
					System.Windows.Forms.MessageBox.Show("Error message:" + System.Environment.NewLine + ex.Message +
						System.Environment.NewLine + System.Environment.NewLine +
						"Stack trace" + System.Environment.NewLine + ex.StackTrace);
				}
			} finally {
				existing_pens = null;
			}

			return _id;
		}

		/// <summary>
		/// Writes only to the pen chosen by getPenProperty. If there are no pens, or only locked
		/// ones, nothing is changed and nothing is reported.
		/// </summary>
		public void setShippingmode(Boolean mode) {
			try {
				IPenProperties pen_properties = getPenProperty();

				if (pen_properties != null) {
					pen_properties.SetProperty(PropertyID.SHIPPING, mode);
				}

				pen_properties = null;
			} catch (PenException ex) {
				if (ex.ErrorCode != PEN_ERROR.PAF_PENNOTCONNECTED) {
					System.Windows.Forms.MessageBox.Show("Error message:" + System.Environment.NewLine + ex.Message +
						System.Environment.NewLine + System.Environment.NewLine +
						"Stack trace" + System.Environment.NewLine + ex.StackTrace);
				}
			}
		}

		public bool getShippingmode() {
			bool _shippingmode = false;

			try {
				IPenProperties pen_properties = getPenProperty();

				if (pen_properties != null) {
					_shippingmode = (bool)pen_properties.GetProperty(PropertyID.SHIPPING);
				}

				pen_properties = null;
			} catch (PenException ex) {
				if (ex.ErrorCode != PEN_ERROR.PAF_PENNOTCONNECTED) {
					System.Windows.Forms.MessageBox.Show("Error message:" + System.Environment.NewLine + ex.Message +
						System.Environment.NewLine + System.Environment.NewLine +
						"Stack trace" + System.Environment.NewLine + ex.StackTrace);
				}
			}

			return _shippingmode;
		}

		/// <summary>
		/// Visits pens in dictionary order; locked pens are logged to the console and skipped. The
		/// result comes from the last unlocked pen and is null when there are no pens, all are
		/// locked, or that pen does not implement IPenProperties. A duplicate ID throws
		/// ArgumentException, which propagates to the caller.
		/// </summary>
		private IPenProperties getPenProperty() {
			Dictionary<String, IPen> pens = new Dictionary<String, IPen>();
			IPenProperties pen_properties = null;
			IPen[] existing_pens = getExistingPens();

			try {
				foreach (IPen pen in existing_pens) {
					pens.Add(pen.GetId(), pen);
				}

				foreach (KeyValuePair<String, IPen> keyValue in pens) {
					String id = keyValue.Key;
					IPen pen = keyValue.Value;

					IPenSecurity pen_security = pen as IPenSecurity;
					if (pen_security != null && pen_security.IsLocked()) {
						System.Console.WriteLine("Pen is locked.\nRetrieving of pen information is forbidden!");
					} else {
						pen_properties = pen as IPenProperties;
					}
				}

				return pen_properties;
			} catch (PenException ex) {
				if (ex.ErrorCode != PEN_ERROR.PAF_PENNOTCONNECTED) {
					System.Windows.Forms.MessageBox.Show("Error message:" + System.Environment.NewLine + ex.Message +
						System.Environment.NewLine + System.Environment.NewLine +
						"Stack trace" + System.Environment.NewLine + ex.StackTrace);
				}
				return null;
			} finally {
				pens.Clear();
				pens = null;
				existing_pens = null;
				// Clearing the local here does not change the value already returned from the try
				// block.
				pen_properties = null;
			}
		}
	}
}
