/*
 * Loads a chip database from MCUDataBase.xml in the application's base directory and answers
 * lookups by chip name. Init reads the shared memory maps first, keyed by their Name, then each
 * Mcu element with its geometry, flash algorithms and references to those maps, and replaces the
 * whole device table at once. The TryGet methods read that table; before Init it is empty, so each
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MCUDataBase.Map;

namespace MCUDataBase
{
    /// <summary>
    /// 芯片数据库：Init 从程序目录读取 MCUDataBase.xml
    /// </summary>
    public static class MCU
    {
        private const string FileName = "MCUDataBase.xml";

        private class Device
        {
            public McuInfo Info;
            public List<Algorithm> Algorithms;
            public Dictionary<Package.FlashArea, MemoryMap> Maps;
        }

        /// <summary>
        /// Keyed by the Mcu Name attribute; a repeated name makes ToDictionary throw during Init.
        /// </summary>
        private static Dictionary<string, Device> Devices = new Dictionary<string, Device>();

        public static string[] MCUList { get; private set; } = new string[0];
        public static string Version { get; private set; }
        public static string Update { get; private set; }

        public static void Init()
        {
            var root = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName)).Root;
            Version = (string)root.Attribute("Version");
            Update = (string)root.Attribute("Update");
            // Maps must be read before the devices, because each Map element of an Mcu is resolved
            // by name against this dictionary and an unknown name throws KeyNotFoundException.
            var maps = root.Element("Maps").Elements("MemoryMap").ToDictionary(m => (string)m.Attribute("Name"), ReadMap);
            // Absent attributes read as 0 through Hex, so HasOB and HasOTP test for the attribute
            // itself; a missing Code element gives an empty algorithm blob, and an Area value that
            // is not a FlashArea name makes Enum.Parse throw.
            Devices = root.Elements("Mcu").ToDictionary(m => (string)m.Attribute("Name"), m => new Device
            {
                Info = new McuInfo
                {
                    Name = (string)m.Attribute("Name"),
                    FlashAddr = Hex(m, "FlashAddr"),
                    FlashSize = Hex(m, "FlashSize"),
                    SectorSize = Hex(m, "SectorSize"),
                    PageSize = Hex(m, "PageSize"),
                    RamAddr = Hex(m, "RamAddr"),
                    RamSize = Hex(m, "RamSize"),
                    HasOB = m.Attribute("OBAddr") != null,
                    OBAddr = Hex(m, "OBAddr"),
                    OBSize = Hex(m, "OBSize"),
                    HasOTP = m.Attribute("OTPAddr") != null,
                    OTPAddr = Hex(m, "OTPAddr"),
                    OTPSize = Hex(m, "OTPSize"),
                },
                Algorithms = m.Elements("Algorithm").Select(a => new Algorithm
                {
                    Addr = Hex(a, "Addr"),
                    Size = Hex(a, "Size"),
                    program_target = new ProgramTarget
                    {
                        program_buffer_size = Hex(a, "ProgramBufferSize"),
                        algo_blob = Convert.FromHexString(((string)a.Element("Code") ?? "").Trim()),
                    },
                }).ToList(),
                Maps = m.Elements("Map").ToDictionary(x => Enum.Parse<Package.FlashArea>((string)x.Attribute("Area")),
                    x => maps[(string)x.Attribute("Name")]),
            });
            // Taken from the dictionary keys, so the list holds each chip name once.
            MCUList = Devices.Keys.ToArray();
        }

        public static bool TryGetMcuInfo(string name, out McuInfo info)
        {
            // An unknown name yields null and false.
            info = Devices.TryGetValue(name, out var device) ? device.Info : null;
            return info != null;
        }

        public static bool TryGetAlgorithmList(string name, out List<Algorithm> list)
        {
            list = Devices.TryGetValue(name, out var device) ? device.Algorithms : null;
            return list != null;
        }

        public static bool TryGetMap(string name, Package.FlashArea area, out MemoryMap map)
        {
            map = null;
            // False when either the chip or the area is missing; map stays null in the first case
            // and is set to null by TryGetValue in the second.
            return Devices.TryGetValue(name, out var device) && device.Maps.TryGetValue(area, out map);
        }

        private static uint Hex(XElement element, string name)
        {
            var attribute = element.Attribute(name);
            // Values are parsed as base-16 text, so "1000" is 0x1000; a missing attribute gives 0
            // rather than an error.
            return attribute == null ? 0 : Convert.ToUInt32(attribute.Value, 16);
        }

        /// <summary>
        /// Msb and Lsb are converted straight to int, so a Field lacking either throws, while an
        /// Option without Default counts as not default and its Text is the element's text content.
        /// </summary>
        private static MemoryMap ReadMap(XElement map) => new MemoryMap
        {
            Registers = new Registers
            {
                Register = map.Elements("Register").Select(r => new Register
                {
                    Name = (string)r.Attribute("Name"),
                    Description = (string)r.Attribute("Description"),
                    AddressOffset = Hex(r, "AddressOffset"),
                    ResetValue = Hex(r, "ResetValue"),
                    Fields = new Fields
                    {
                        Field = r.Elements("Field").Select(f => new Field
                        {
                            Name = (string)f.Attribute("Name"),
                            Description = (string)f.Attribute("Description"),
                            Msb = (int)f.Attribute("Msb"),
                            Lsb = (int)f.Attribute("Lsb"),
                            Options = new Options
                            {
                                OptionList = f.Elements("Option").Select(o => new Option
                                {
                                    Value = Hex(o, "Value"),
                                    IsDefault = (bool?)o.Attribute("Default") ?? false,
                                    Text = o.Value,
                                }).ToList(),
                            },
                        }).ToList(),
                    },
                }).ToList(),
            },
        };
    }
}
