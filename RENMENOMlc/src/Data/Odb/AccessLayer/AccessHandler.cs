/*
 * Translates ODB entries between raw records of the ODB2 session and XmlItem values. ReadRecords
 * fetches a device's records for an LRI range together with their descriptions, and Read cuts the
 * record buffer into equal slices and decodes each one through ToItem. SetParameter reads one
 * record back, patches its text or state in place and writes the same buffer. NewRecord picks the
 * record layout from a description's LriType, and TagName looks up the tag names of state records
 * in the tag list object. IsLoggedIn and ForceWrite are the only state kept between calls, and
 * Session.SessionID must belong to an open session before any method is used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using RENMENO.Data.Odb.Types;
using RENMENO.Data.Odb.Types.Generated;
using RENMENO.Diagnostics;
using RENMENO.Net.RemoteOdb2;

namespace RENMENO.Data.Odb.AccessLayer
{
    public interface IAccessHandler
    {
        bool IsLoggedIn { get; }

        bool ForceWrite { get; set; }

        bool DeviceLogin(UserLevel userLevel, string password, bool remote, LoginType loginType);

        bool Login(UserLevel userLevel, string password, bool remote, LoginType loginType);

        void Logout();

        ItemCollection GetParameter(OdbAddress odbAddress);

        ItemCollection GetProcessData(DeviceAddress deviceAddress, OdbAddressRangeCollection ranges);

        void SetParameter(ItemBase item);

        void SetParameter(DeviceAddress deviceAddress, ItemBase[] items);
    }

    /// <summary>
    /// Reads and writes ODB entries through the session of ODB2. An entry's record layout is named
    /// by the LriType of its description, which is the logger's record with the same LRI in the
    /// next object (object id + 1), as RpcManager reads it; its Desc1 is the scale factor of numbers.
    /// </summary>
    public class AccessHandler : IAccessHandler
    {
        /// <summary>
        /// These are the LriType values NewRecord accepts; any other type makes it throw
        /// NotSupportedException, which no method here catches.
        /// </summary>
        private const byte LriTypeValue = 0;    // FormatC0S32, the value is Avg
        private const byte LriTypeCounter = 1;  // FormatC2, the value is Sum
        private const byte LriTypeText = 2;     // FormatC1Str
        private const byte LriTypeStatus = 3;   // FormatC1State, tag names in the tag list
        private const ushort TagListObject = 0x5D00;

        /// <summary>
        /// SusyId 0 and serial number 0: the address that every parameter read and single-item
        /// write goes to.
        /// </summary>
        private static readonly DeviceAddress Logger = new DeviceAddress(0, 0);

        public bool IsLoggedIn { get; private set; }

        public bool ForceWrite { get; set; }

        public bool DeviceLogin(UserLevel userLevel, string password, bool remote, LoginType loginType)
        {
            return Login(userLevel, password, remote, loginType);
        }

        /// <summary>
        /// Compares with the level's password parameter of the logger: Guest in object 0x6800 at
        /// LRI 0x841E00, each further level two objects and one LRI block on.
        /// </summary>
        public bool Login(UserLevel userLevel, string password, bool remote, LoginType loginType)
        {
            // Example: a level whose numeric value is 2 reads object 0x6804 at LRI AcsPwdUsr6800 +
            // 0x200.
            uint lri = LriDef.AcsPwdUsr6800 + 0x100 * (uint)userLevel;
            ItemCollection items = Read(Logger, (ushort)(0x6800 + 2 * (int)userLevel), lri, lri);
            // Needs exactly one decoded item and an ordinal string match; any other outcome leaves
            // the handler logged out, even if an earlier login had succeeded.
            IsLoggedIn = items.Count == 1 && items[0].ValueString == password;
            return IsLoggedIn;
        }

        public void Logout()
        {
            IsLoggedIn = false;
        }

        public ItemCollection GetParameter(OdbAddress odbAddress)
        {
            // Reads the single LRI of the address from the logger; a failed read gives an empty
            // collection.
            return Read(Logger, odbAddress.ObjectId.ID, odbAddress.LRI.Value, odbAddress.LRI.Value);
        }

        public ItemCollection GetProcessData(DeviceAddress deviceAddress, OdbAddressRangeCollection ranges)
        {
            var items = new ItemCollection();
            // Ranges are read one after another and their items concatenated in range order; a
            // range that fails to read adds nothing.
            foreach (OdbAddressRange range in ranges)
                items.AddRange(Read(deviceAddress, range.ObjectId, range.First, range.Last));
            return items;
        }

        public void SetParameter(ItemBase item)
        {
            SetParameter(Logger, new[] { item });
        }

        /// <summary>
        /// Writes texts and states; an unchanged value is written only with ForceWrite.
        /// </summary>
        public void SetParameter(DeviceAddress deviceAddress, ItemBase[] items)
        {
            foreach (ItemBase item in items)
            {
                ushort objectId = item.OdbAddress.ObjectId.ID;
                uint lri = item.OdbAddress.LRI.Value;
                byte[] data;
                Dictionary<uint, FormatDesc> descriptions;
                // Only an item whose LRI reads back as exactly one record is written; the others
                // are skipped without notice.
                if (ReadRecords(deviceAddress, objectId, lri, lri, out data, out descriptions) != 1)
                    continue;
                XmlItem current = ToItem(data, 0, objectId, descriptions[lri]);
                // The comparison is on the decoded text, so for a state record the current value
                // is the name of its first tag with a nonzero count.
                if (current.ValueString == item.ValueString && !ForceWrite)
                    continue;

                OdbRecord record = NewRecord(descriptions[lri].LriType.Value);
                int pos = 0;
                // The record is rebuilt from the bytes just read, so every field except the one
                // patched below keeps its stored value.
                record.Deserialize(data, ref pos);
                if (record is FormatC1Str)
                    ((FormatC1Str)record).STR32.Value = item.ValueString;
                else if (record is FormatC1State)
                    for (int i = 0; i < current.Children.Count; i++)
                        ((FormatC1State)record).Tags[i].TagCnt.Value = (byte)(((XmlItem)current.Children[i]).TagNameSerialize == item.ValueString ? 1 : 0);
                else
                    continue;
                pos = 0;
                // Serializes over the original buffer, which is then sent whole as the new content
                // of that one LRI.
                record.Serialize(data, ref pos);
                short result = ODB2.Instance.Write(Session.SessionID, deviceAddress.SusyId, deviceAddress.SerialNumber, objectId,
                                                   15, 0, lri, lri, 0, uint.MaxValue, (uint)data.Length, data);
                // A negative result is only logged: the remaining items are still processed and
                // nothing is reported to the caller.
                if (result < 0)
                    Logging.WriteLine(MessageType.Error, string.Format("AccessHandler: writing {0} of {1} failed: {2}", item.OdbAddress, deviceAddress, result));
            }
        }

        private static ItemCollection Read(DeviceAddress deviceAddress, ushort objectId, uint first, uint last)
        {
            var items = new ItemCollection();
            byte[] data;
            Dictionary<uint, FormatDesc> descriptions;
            int count = ReadRecords(deviceAddress, objectId, first, last, out data, out descriptions);
            for (int i = 0; i < count; i++)
            {
                // Records are taken as equal in size: with 3 records in 96 bytes the slices start
                // at 0, 32 and 64. With count 0 the loop does not run.
                int pos = i * data.Length / count;
                FormatDesc description;
                // The LRI is the low 24 bits of the record's first four bytes; a record with no
                // matching description is dropped.
                if (descriptions.TryGetValue(BitConverter.ToUInt32(data, pos) & 0xFFFFFF, out description))
                    items.Add(ToItem(data, pos, objectId, description));
            }
            return items;
        }

        /// <summary>
        /// Reads the records and their descriptions; returns the number of records, 0 on failure.
        /// </summary>
        private static int ReadRecords(DeviceAddress deviceAddress, ushort objectId, uint first, uint last,
                                       out byte[] data, out Dictionary<uint, FormatDesc> descriptions)
        {
            descriptions = new Dictionary<uint, FormatDesc>();
            byte[] descData = new byte[0];
            data = new byte[0];
            uint recSize = 0, descSize = 0, size = 0;
            // The descriptions are read only after the records succeed, from device 0/0 in the
            // next object for the same LRI range; a negative result or a zero record size returns
            // 0.
            if (ODB2.Instance.Read(Session.SessionID, deviceAddress.SusyId, deviceAddress.SerialNumber, objectId, 15, 0,
                                   first, last, 0, uint.MaxValue, ref data, ref recSize, ref size) < 0 || recSize == 0 ||
                ODB2.Instance.Read(Session.SessionID, 0, 0, (ushort)(objectId + 1), 15, 0,
                                   first, last, 0, uint.MaxValue, ref descData, ref descSize, ref size) < 0)
                return 0;
            // Descriptions follow one another in the buffer and Deserialize advances pos; if an
            // LRI repeats, the last description wins.
            for (int pos = 0; pos < descData.Length; )
            {
                var description = new FormatDesc();
                description.Deserialize(descData, ref pos);
                descriptions[description.LRI.Value] = description;
            }
            // Integer division, so trailing bytes shorter than recSize do not count as a record.
            return (int)(data.Length / recSize);
        }

        private static OdbRecord NewRecord(byte lriType)
        {
            switch (lriType)
            {
                case LriTypeValue: return new FormatC0S32();
                case LriTypeCounter: return new FormatC2();
                case LriTypeText: return new FormatC1Str();
                case LriTypeStatus: return new FormatC1State();
            }
            throw new NotSupportedException("LriType " + lriType);
        }

        private static XmlItem ToItem(byte[] data, int pos, ushort objectId, FormatDesc description)
        {
            // pos is passed by value, so decoding here leaves the caller's offset unchanged.
            var item = new XmlItem { OdbAddress = new OdbAddress(objectId, BitConverter.ToUInt32(data, pos) & 0xFFFFFF) };
            OdbRecord record = NewRecord(description.LriType.Value);
            record.Deserialize(data, ref pos);
            // Example: a value record with Avg 2305 and a factor of 0.1 gives BaseValue 230.5 and
            // ValueString "230.5" in invariant format.
            decimal scale = (decimal)description.Desc1.toF32.Value;
            if (record is FormatC0S32)
                item.BaseValue = ((FormatC0S32)record).Avg.Value * scale;
            else if (record is FormatC2)
                item.BaseValue = ((FormatC2)record).Sum.Value * scale;
            if (record is FormatC1Str)
                item.ValueString = ((FormatC1Str)record).STR32.Value;
            else if (record is FormatC1State)
            {
                foreach (C1TagEntry tag in ((FormatC1State)record).Tags)
                {
                    // A zero tag ends the list, so tags after it are neither shown nor rewritten
                    // by SetParameter.
                    if (tag.Tag.Value == 0)
                        break;
                    var child = new XmlItem { OdbAddress = item.OdbAddress, TagNameSerialize = TagName(tag.Tag.Value), ValueString = tag.TagCnt.Value > 0 ? "1" : "0" };
                    item.Children.Add(child);
                    // ValueString becomes the name of the first tag with a nonzero count, and
                    // stays null if no count is set.
                    if (tag.TagCnt.Value > 0 && item.ValueString == null)
                        item.ValueString = child.TagNameSerialize;
                }
            }
            else
                item.ValueString = item.BaseValue.ToString(CultureInfo.InvariantCulture);
            return item;
        }

        private static string TagName(uint tag)
        {
            byte[] data = new byte[0];
            uint recSize = 0, size = 0;
            // Makes one ODB read per tag, on device 0/0 with the tag as LRI; the name is decoded
            // from the start of whatever that read returns.
            ODB2.Instance.Read(Session.SessionID, 0, 0, TagListObject, 15, 0, tag, tag, 0, uint.MaxValue, ref data, ref recSize, ref size);
            var name = new Format46();
            int pos = 0;
            name.Deserialize(data, ref pos);
            return name.TagName.Value;
        }
    }
}
