/*
 * Wraps a native persistent-memory library through P/Invoke and turns its numeric status codes
 * into exceptions. Each public method except TerminateTerminalPersistentMemoryLibrary checks the
 * returned status against STATUS_SUCCESS and throws the ApplicationException built by
 * LibraryFailedException on anything else, so callers never handle status codes. The API covers
 * three stores: odometers grouped under devices, terminal strings, and terminal data elements.
 * Each store exposes a count, an identifier list, a label and a value. Identifier lists are read
 * in two steps, a count and then a fetch into an array of that size, while labels and values are
 * read into fixed-size buffers sized by the constants below. The class has no fields, so its
 * instances carry no state between calls.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Fenvivia.Retail.CommandCenter.RpswDataCollector
{
	/// <summary>
	/// .NET wrapper for the FENVIVIA Retail Terminal Persistent Memory API.
	/// </summary>
	internal class TerminalPersistentMemory
	{
		#region Maximum server lengths (for buffer allocation).

		/// <summary>
		/// Label buffers hold up to 64 characters plus the terminator; labels are marshalled as
		/// UTF-16 (LPWStr), so this capacity counts characters, not bytes.
		/// </summary>
		const int MAX_LABEL_LENGTH				= 65;
		/// <summary>
		/// Terminal string values fit 32 characters plus the terminator and, unlike labels, are
		/// marshalled as ANSI (LPStr).
		/// </summary>
		const int MAX_TERMINAL_STRING_LENGTH	= 33;
		/// <summary>
		/// Terminal data is a raw byte array, so all 64 bytes are available for data and the
		/// terminator rule does not apply.
		/// </summary>
		const int MAX_TERMINAL_DATA_LENGTH		= 64;

		// Lengths must include space for null terminator on char arrays.
		#endregion

		#region  Status constants.

		const uint STATUS_SUCCESS						= 0;
		/// <summary>
		/// Codes 1 to 17 each get their own message in LibraryFailedException; any other value
		/// falls through to its default branch, which keeps the number in the text.
		/// </summary>
		const uint STATUS_LIBRARY_NOT_INITIALIZED		= 1;
		const uint STATUS_LIBRARY_RESOURCE_FAILED		= 2;
		const uint STATUS_LIBRARY_RESOURCE_TIMEOUT		= 3;
		const uint STATUS_INVALID_DEVICE_ID				= 4;
		const uint STATUS_INVALID_ODOMETER_ID			= 5;
		const uint STATUS_INVALID_TERMINAL_STRING_ID	= 6;
		const uint STATUS_INVALID_TERMINAL_DATA_ID		= 7;
		const uint STATUS_ID_ARRAY_TOO_SMALL			= 8;
		const uint STATUS_READ_FILE_FAILED				= 9;
		const uint STATUS_WRITE_FILE_FAILED				= 10;
		const uint STATUS_INVALID_PARAMETER				= 11;
		const uint STATUS_PERSISTENT_MEMORY_FAILURE		= 12;
		const uint STATUS_PERSISTENT_MEMORY_LAYOUT_ERROR	= 13;
		const uint STATUS_DRIVER_OPEN_FAILED			= 14;
		const uint STATUS_DRIVER_NOT_INSTALLED			= 15;
		const uint STATUS_DRIVER_START_FAILED			= 16;
		const uint STATUS_LIBRARY_CONFIG_ERROR			= 17;

		// Other failure status codes are possible.
		#endregion

		#region  Imported native functions.

		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_InitializeTerminalPersistentMemoryLibrary@4",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _InitializeTerminalPersistentMemoryLibrary(uint reserved);
		/// <summary>
		/// Entry points use stdcall decorated names, where the number after @ is the byte size of
		/// the arguments; in a 32-bit process _GetOdometerLabel@16 takes four 4-byte values: two
		/// identifiers, a length pointer and a buffer pointer.
		/// </summary>
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_TerminateTerminalPersistentMemoryLibrary@0",CallingConvention=CallingConvention.StdCall)]
		private static extern void _TerminateTerminalPersistentMemoryLibrary();
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_CreatePersistentMemoryDumpFile@4",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _CreatePersistentMemoryDumpFile([MarshalAs(UnmanagedType.LPStr)]string filePath);
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_InitializePersistentMemory@0",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _InitializePersistentMemory();

		/// <summary>
		/// Odometers are two-level: device identifiers come first, and each odometer call takes a
		/// device identifier plus an odometer identifier within that device.
		/// </summary>
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_GetNumberOfOdometerDevices@4",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _GetNumberOfOdometerDevices(out uint numDevices);
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_GetOdometerDeviceIdentifiers@8",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _GetOdometerDeviceIdentifiers(uint numDeviceIds, uint[] deviceIds);
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_GetOdometerDeviceLabel@12",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _GetOdometerDeviceLabel(uint deviceId, ref uint deviceLabelLength, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder deviceLabel);

		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_GetNumberOfOdometers@8",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _GetNumberOfOdometers(uint deviceId, out uint numOdometers);
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_GetOdometerIdentifiers@12",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _GetOdometerIdentifiers(uint deviceId, uint numOdometerIds, uint[] odometerIds);
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_GetOdometerLabel@16",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _GetOdometerLabel(uint deviceId, uint odometerId, ref uint labelLength, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder label);
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_GetOdometerUnitsLabel@16",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _GetOdometerUnitsLabel(uint deviceId, uint odometerId, ref uint labelLength, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder label);
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_GetOdometerValue@12",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _GetOdometerValue(uint deviceId, uint odometerId, out uint value);
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_SetOdometerValue@12",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _SetOdometerValue(uint deviceId, uint odometerId, uint value);
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_FlushOdometers@0",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _FlushOdometers();

		/// <summary>
		/// Terminal strings and terminal data elements are flat lists, each addressed by a single
		/// identifier with no device level.
		/// </summary>
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_GetNumberOfTerminalStrings@4",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _GetNumberOfTerminalStrings(out uint numStrings);
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_GetTerminalStringIdentifiers@8",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _GetTerminalStringIdentifiers(uint numStrings, uint[] stringIds);
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_GetTerminalStringLabel@12",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _GetTerminalStringLabel(uint stringId, ref uint labelLength, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder label);
		/// <summary>
		/// The value uses LPStr while the label functions use LPWStr, so string values cross the
		/// boundary as single-byte ANSI text.
		/// </summary>
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_GetTerminalStringValue@12",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _GetTerminalStringValue(uint stringId, ref uint valueLength, [MarshalAs(UnmanagedType.LPStr)]StringBuilder value);
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_SetTerminalStringValue@8",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _SetTerminalStringValue(uint stringId, [MarshalAs(UnmanagedType.LPStr)]string value);

		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_GetNumberOfTerminalDataElements@4",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _GetNumberOfTerminalDataElements(out uint numDataElements);
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_GetTerminalDataIdentifiers@8",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _GetTerminalDataIdentifiers(uint numDataElements, uint[] dataIds);
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_GetTerminalDataLabel@12",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _GetTerminalDataLabel(uint dataId, ref uint labelLength, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder label);
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_GetTerminalDataValue@12",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _GetTerminalDataValue(uint dataId, ref uint valueLength, byte[] value);
		/// <summary>
		/// The length is passed by reference here as well as on get; the wrapper ignores whatever
		/// the library writes back into it.
		/// </summary>
		[DllImport("FenviviaTerminalPersistentMemory.dll",EntryPoint="_SetTerminalDataValue@12",CallingConvention=CallingConvention.StdCall)]
		private static extern uint _SetTerminalDataValue(uint dataId, ref uint valueLength, byte[] value);

		#endregion

		#region  Wrapped native functions.

		/// <summary>
		/// Passes 0 for the reserved argument; a nonzero status is thrown as an exception rather
		/// than returned.
		/// </summary>
		public void InitializeTerminalPersistentMemoryLibrary()
		{
			uint status = _InitializeTerminalPersistentMemoryLibrary(0);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);
		}

		/// <summary>
		/// The native function returns nothing, so this wrapper has no way to report a failed
		/// shutdown.
		/// </summary>
		public void TerminateTerminalPersistentMemoryLibrary()
		{
			// No return value.
			_TerminateTerminalPersistentMemoryLibrary();
		}

		/// <summary>
		/// filePath is marshalled as an ANSI string, so characters outside the current code page
		/// may not reach the library unchanged.
		/// </summary>
		public void CreatePersistentMemoryDumpFile(string filePath)
		{
			uint status = _CreatePersistentMemoryDumpFile(filePath);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);
		}

		public void InitializePersistentMemory()
		{
			uint status = _InitializePersistentMemory();

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);
		}

		public uint GetNumberOfOdometerDevices()
		{
			uint numDevices;
			uint status = _GetNumberOfOdometerDevices(out numDevices);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);

			return numDevices;
		}

		/// <summary>
		/// Makes two native calls, count and then identifiers, and does not reuse
		/// GetNumberOfOdometerDevices; the status handling is the same.
		/// </summary>
		public uint[] GetOdometerDeviceIdentifiers()
		{
			uint numDevices;
			uint status = _GetNumberOfOdometerDevices(out numDevices);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);

			// The array is sized from the count just read, and that same count is passed as its
			// capacity. For 3 devices a 3-element array is filled; a count of 0 allocates an empty
			// array, which is returned if the fetch succeeds.
			uint[] deviceIds = new uint[numDevices];
			status = _GetOdometerDeviceIdentifiers(numDevices, deviceIds);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);

			return deviceIds;
		}

		public string GetOdometerDeviceLabel(uint deviceId)
		{
			// Capacity 65 is passed in as the buffer length, so the library can write at most 64
			// characters plus the terminator.
			StringBuilder deviceLabel = new StringBuilder(MAX_LABEL_LENGTH);
			// The length goes in by reference, but its updated value is never read, because the
			// StringBuilder marshaller copies the text back up to the terminator.
			uint deviceLabelLength = (uint)deviceLabel.Capacity;
			uint status = _GetOdometerDeviceLabel(deviceId, ref deviceLabelLength, deviceLabel);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);

			return deviceLabel.ToString();
		}

		public uint GetNumberOfOdometers(uint deviceId)
		{
			uint numOdometers;
			uint status = _GetNumberOfOdometers(deviceId, out numOdometers);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);


			return numOdometers;
		}

		/// <summary>
		/// Uses the same count-then-fetch pattern as the device identifiers, scoped to one device;
		/// if the count call fails, no array is allocated.
		/// </summary>
		public uint[] GetOdometerIdentifiers(uint deviceId)
		{
			uint numOdometers;
			uint status = _GetNumberOfOdometers(deviceId, out numOdometers);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);


			uint[] odometerIds = new uint[numOdometers];
			status = _GetOdometerIdentifiers(deviceId, numOdometers, odometerIds);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);

			return odometerIds;
		}

		/// <summary>
		/// Follows the fixed-buffer pattern of GetOdometerDeviceLabel, addressed by device and
		/// odometer identifier together.
		/// </summary>
		public string GetOdometerLabel(uint deviceId, uint odometerId)
		{
			StringBuilder label = new StringBuilder(MAX_LABEL_LENGTH);
			uint labelLength = (uint)label.Capacity;
			uint status = _GetOdometerLabel(deviceId, odometerId, ref labelLength, label);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);


			return label.ToString();
		}

		/// <summary>
		/// Works like GetOdometerLabel but reads the units label through a separate entry point.
		/// </summary>
		public string GetOdometerUnitsLabel(uint deviceId, uint odometerId)
		{
			StringBuilder label = new StringBuilder(MAX_LABEL_LENGTH);
			uint labelLength = (uint)label.Capacity;
			uint status = _GetOdometerUnitsLabel(deviceId, odometerId, ref labelLength, label);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);


			return label.ToString();
		}

		/// <summary>
		/// value is only returned on success; on failure the exception is thrown before the out
		/// value is ever used.
		/// </summary>
		public uint GetOdometerValue(uint deviceId, uint odometerId)
		{
			uint value;
			uint status = _GetOdometerValue(deviceId, odometerId, out value);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);


			return value;
		}

		/// <summary>
		/// Writes a single odometer and does not call FlushOdometers itself.
		/// </summary>
		public void SetOdometerValue(uint deviceId, uint odometerId, uint value)
		{
			uint status = _SetOdometerValue(deviceId, odometerId, value);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);

		}

		/// <summary>
		/// Takes no arguments and only forwards the library's status.
		/// </summary>
		public void FlushOdometers()
		{
			uint status = _FlushOdometers();

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);

		}

		public uint GetNumberOfTerminalStrings()
		{
			uint numStrings;
			uint status = _GetNumberOfTerminalStrings(out numStrings);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);


			return numStrings;
		}

		/// <summary>
		/// Uses the same count-then-fetch pattern as the odometer identifiers, over the flat list
		/// of terminal strings.
		/// </summary>
		public uint[] GetTerminalStringIdentifiers()
		{
			uint numStrings;
			uint status = _GetNumberOfTerminalStrings(out numStrings);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);


			uint[] stringIds = new uint[numStrings];
			status = _GetTerminalStringIdentifiers(numStrings, stringIds);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);

			return stringIds;
		}

		public string GetTerminalStringLabel(uint stringId)
		{
			StringBuilder label = new StringBuilder(MAX_LABEL_LENGTH);
			uint labelLength = (uint)label.Capacity;
			uint status = _GetTerminalStringLabel(stringId, ref labelLength, label);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);


			return label.ToString();
		}

		/// <summary>
		/// Reads into a 33-character ANSI buffer, so a stored value can come back with at most 32
		/// characters.
		/// </summary>
		public string GetTerminalStringValue(uint stringId)
		{
			StringBuilder value = new StringBuilder(MAX_TERMINAL_STRING_LENGTH);
			uint valueLength = (uint)value.Capacity;
			uint status = _GetTerminalStringValue(stringId, ref valueLength, value);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);


			return value.ToString();
		}

		/// <summary>
		/// value is marshalled as ANSI text and its length is not checked in this wrapper; a
		/// rejection by the library only arrives as a nonzero status, which becomes an exception.
		/// </summary>
		public void SetTerminalStringValue(uint stringId, string value)
		{
			uint status = _SetTerminalStringValue(stringId, value);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);

		}

		public uint GetNumberOfTerminalDataElements()
		{
			uint numDataElements;
			uint status = _GetNumberOfTerminalDataElements(out numDataElements);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);

			return numDataElements;
		}

		/// <summary>
		/// Uses the same count-then-fetch pattern as the other identifier lists, over the terminal
		/// data elements.
		/// </summary>
		public uint[] GetTerminalDataIdentifiers()
		{
			uint numDataElements;
			uint status = _GetNumberOfTerminalDataElements(out numDataElements);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);


			uint[] dataIds = new uint[numDataElements];
			status = _GetTerminalDataIdentifiers(numDataElements, dataIds);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);

			return dataIds;
		}

		/// <summary>
		/// Follows the same 65-character label buffer pattern as the other label readers.
		/// </summary>
		public string GetTerminalDataLabel(uint dataId)
		{
			StringBuilder label = new StringBuilder(MAX_LABEL_LENGTH);
			uint labelLength = (uint)label.Capacity;
			uint status = _GetTerminalDataLabel(dataId, ref labelLength, label);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);


			return label.ToString();
		}

		public byte[] GetTerminalDataValue(uint dataId)
		{
			// Starts with the full 64-byte buffer; the code then treats the updated valueLength as
			// the number of bytes actually written.
			byte[] value = new byte[MAX_TERMINAL_DATA_LENGTH];
			uint valueLength = (uint)value.Length;
			uint status = _GetTerminalDataValue(dataId, ref valueLength, value);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);

			// Copy the array so that the returned data is exactly 
			// the expected length.
			byte[] returnedValue = new byte[valueLength];
			// For example, if valueLength comes back as 10, the result is a new 10-byte array
			// holding the first 10 bytes of the buffer, and the other 54 are dropped.
			System.Array.Copy(value, returnedValue, valueLength);
			return returnedValue;
		}

		public void SetTerminalDataValue(uint dataId, byte[] value)
		{
			// value must not be null, because reading Length on null throws NullReferenceException
			// before the native call is made. The whole array length is sent, so a 16-byte array
			// sends 16.
			uint valueLength = (uint)value.Length;
			uint status = _SetTerminalDataValue(dataId, ref valueLength, value);

			if (status != STATUS_SUCCESS)
				throw LibraryFailedException(status);

		}
		#endregion

		#region Helper functions.

		/// <summary>
		/// Builds the exception but does not throw it; callers write throw
		/// LibraryFailedException(status), so the stack trace starts in the wrapper that failed.
		/// </summary>
		private ApplicationException LibraryFailedException(uint status)
		{
			string msg;

			// Cases use the status constants above, so each listed code maps to one fixed message.
			switch (status)
			{
				case STATUS_SUCCESS:
					msg = "The API succeeded.";
					break;

				case STATUS_LIBRARY_NOT_INITIALIZED:
					msg = "The library is not initialized.";
					break;

				case STATUS_LIBRARY_RESOURCE_FAILED:
					msg = "An implementation resource (mutex, event log, etc.) failed.";
					break;

				case STATUS_LIBRARY_RESOURCE_TIMEOUT:
					msg = "Timeout.";
					break;

				case STATUS_INVALID_DEVICE_ID:
					msg = "Invalid device identifier.";
					break;

				case STATUS_INVALID_ODOMETER_ID:
					msg = "Invalid odometer identifier.";
					break;

				case STATUS_INVALID_TERMINAL_STRING_ID:
					msg = "Invalid terminal string identifier.";
					break;

				case STATUS_INVALID_TERMINAL_DATA_ID:
					msg = "Invalid terminal data identifier.";
					break;

				case STATUS_ID_ARRAY_TOO_SMALL:
					msg = "Array too small.";
					break;

				case STATUS_READ_FILE_FAILED:
					msg = "File could not be read.";
					break;

				case STATUS_WRITE_FILE_FAILED:
					msg = "File could not be written.";
					break;

				case STATUS_INVALID_PARAMETER:
					msg = "Invalid parameter.";
					break;

				case STATUS_PERSISTENT_MEMORY_FAILURE:
					msg = "Persistent memory device failure.";
					break;

				case STATUS_PERSISTENT_MEMORY_LAYOUT_ERROR:
					msg = "Persistent memory layout could not be loaded or is invalid.";
					break;

				case STATUS_DRIVER_OPEN_FAILED:
					msg = "FENVIVIA Bus Master driver could not be opened.";
					break;

				case STATUS_DRIVER_NOT_INSTALLED:
					msg = "FENVIVIA Bus Master driver is not installed.";
					break;

				case STATUS_DRIVER_START_FAILED:
					msg = "FENVIVIA Bus Master driver could not be started or restarted.";
					break;

				case STATUS_LIBRARY_CONFIG_ERROR:
					msg = "Library configuration could not be loaded or is invalid.";
					break;


				// Unlisted codes keep their number; status 42, for example, gives the message
				// "Unknown library status (42)".
				default:
					msg = string.Format("Unknown library status ({0})", status);
					break;
			}

			// The status number is not stored on the exception, so for listed codes only the
			// message text identifies the failure.
			return new ApplicationException(msg);

		}

		#endregion

	}
}
