/*
 * Tests for the INI reader/writer, EEPROM backup and restore, and slot-name reading, most of them
 * run against a Device fixture disposed at the end of each test. Device.Write, Read and SetHWID
 * are static, so one test's hardware ID or memory changes can reach the next unless they are
 * undone.
 */
using System.IO;
using System.Linq;
using BackupUtility;
using Xunit;

/// <summary>
/// The rules that the jobs rest on.
/// </summary>
public class RuleTests
{
	[Fact]
	public void IniFileMatchesNamesWithoutCaseKeepsValuesAndWritesOnClose()
	{
		string file = Path.GetTempFileName();
		// Section and key names are mixed case on purpose, and Slot2's value is a single space.
		File.WriteAllText(file, "[OS]\r\nsn=A-1\r\nPlatform=WP8X4X\r\n[TheModuleOnSlot]\r\nSlot2= \r\n[Slot]\r\nslot0=8114\r\nslot1=87017\r\n");
		TIniFile ini = new TIniFile(file);
		Assert.Equal("A-1", ini.ReadString("os", "SN", "false"));
		Assert.Equal(" ", ini.ReadString("TheModuleOnSlot", "Slot2", "false"));
		// A key that exists only in another section must give back the default.
		Assert.Equal("false", ini.ReadString("OS", "Slot2", "false"));
		ini.DeleteKey("OS", "PLATFORM");
		ini.EraseSection("slot");
		ini.WriteString("OS", "OSVersion", "1.8.2.3");
		ini.WriteString("Note", "Note", "x=y");
		Assert.Equal("false", ini.ReadString("Slot", "slot0", "false"));
		ini.Close();
		// The expected file drops the deleted key and the erased section, appends OSVersion to the
		// end of OS, and adds Note as a new last section.
		Assert.Equal(new[] { "[OS]", "sn=A-1", "OSVersion=1.8.2.3", "[TheModuleOnSlot]", "Slot2= ", "[Note]", "Note=x=y" }, File.ReadAllLines(file));
		Assert.Equal("x=y", new TIniFile(file).ReadString("NOTE", "note", "false"));
		File.Delete(file);
	}

	[Fact]
	public void CloneRestoreOfTheEEPROMLeavesTheCalibrationPagesAlone()
	{
		using (Device device = new Device())
		{
			string file = Path.Combine(device.Folder, "EEPROM.byte");
			File.WriteAllBytes(file, Enumerable.Repeat((byte)0x5A, 64 * 256).ToArray());
			// Pages above 31 sit 0x20000 higher, so page 51 is at 0x3300 + 0x20000 = 0x23300.
			for (int page = 0; page < 64; page++)
				Device.Write((uint)(page * 0x100 + (page > 31 ? 0x20000 : 0)), 1, 0);
			device.Form.RestoreEEPROM(file, true);
			for (int page = 0; page < 64; page++)
			{
				// With the flag set to true, pages 3, 51 and 56 must keep the 0 written above.
				byte expected = (byte)(page == 3 || page == 51 || page == 56 ? 0 : 0x5A);
				Assert.Equal(expected, Device.Read((uint)(page * 0x100 + (page > 31 ? 0x20000 : 0)), 1, 1)[0]);
			}
		}
	}

	[Fact]
	public void EEPROMRestoreOnAnXWBoardWritesEachPageWhereBackupReadIt()
	{
		using (Device device = new Device())
		{
			string file = Path.Combine(device.Folder, "EEPROM.byte");
			uint[] addresses = { 0x21E00, 0x21F00, 0x0100 };
			foreach (uint address in addresses)
				Device.Write(address, 1, (byte)(address >> 8));
			Device.SetHWID("WP5XXX");
			try
			{
				device.Form.BackUpEEPROM(file);
				foreach (uint address in addresses)
					Device.Write(address, 1, 0);
				device.Form.RestoreEEPROM(file, false);
			}
			finally
			{
				// The ID is set back here so that later tests are not run as a WP5XXX board.
				Device.SetHWID("WP8X4X");
			}
			Assert.Equal(addresses.Select(address => (byte)(address >> 8)), addresses.Select(address => Device.Read(address, 1, 1)[0]));
		}
	}

	[Fact]
	public void ReadSlotAsksTheSerialModuleItsNameOverTheUART()
	{
		using (Device device = new Device())
		{
			string[] names = new string[8];
			device.Form.ReadSlot(names);
			// Slots with no name come back as a single space.
			Assert.Equal(new[] { "8114", "87017", " ", " ", " ", " ", " ", " " }, names);
			Assert.Contains("slot1=87017", File.ReadAllLines("/windows/slotmodule.ini"));
		}
	}
}
