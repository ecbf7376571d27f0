/*
 * Reads a Java class file into a byte array and parses it section by section on demand: the
 * constant pool, interfaces, fields, methods and class attributes. Each section is found from
 * where the previous one ends. Each reader therefore first makes sure the end offset before it is
 * known, working back through ConstantPool, InterfacesByteEnd, FieldsByteEnd and MethodsByteEnd
 * when that offset is still zero. Those end offsets and the parsed caches are the state the
 * members share. AddConstant and AddMethod edit the bytes by inserting into a new array and
 * patching the counts, and Save writes the current bytes back out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using RABE.Collections;
using RABE.Attributes;

namespace RABE
{
    public class jClass
    {
        public jJar jar;
        /// <summary>
        /// The whole class file. Insertions replace it with a new, longer array rather than growing
        /// it, so an outside reference to the old array stops seeing edits.
        /// </summary>
        public byte[] hex;
        private String fileName = "";
        /// <summary>
        /// Each holds the index of the last byte of the constant pool, interfaces table, fields
        /// table or methods table. Zero means not yet computed, which is why every reader tests for
        /// zero first. AddConstant shifts only the later offsets that are already nonzero.
        /// </summary>
        private long constantByteEnd,interfacesByteEnd, fieldsByteEnd, methodsByteEnd;
        /// <summary>
        /// Milliseconds each section's parse took, measured as the difference of two GetTickCount
        /// readings and set each time that section is parsed.
        /// </summary>
        public long constantGrabTime, interfacesGrabTime, fieldsGrabTime, methodsGrabTime, attributesGrabTime;

        /// <summary>
        /// Parsed caches. Slot 0 of the constant pool, interfaces, fields and methods arrays is
        /// null, so entries sit at the 1-based indices the class file uses. The class attribute
        /// array has no such slot.
        /// </summary>
        private ConstantCollection constPool;
        private String[] interfaces;
        private FieldCollection fields;
        private MethodCollection methods;
        private DefaultAttribute[] attributes;
        public int scrollPos = -1;
        private string name;

        /// <summary>
        /// Read cursor for readByte, readByte2 and readByte4. Only the constant pool parser uses
        /// it, and it is left one past the last pool byte.
        /// </summary>
        private long pos;
        public Dictionary<string, bool> treeState;
        public string selectedNode;

        /// <summary>
        /// Windows tick counter in milliseconds, used here only to time the section parsers.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint GetTickCount();
        public override string ToString()
        {
            // The name is derived once and cached: the text after the last backslash, with
            // ".class" removed, so dir\Foo.class gives Foo. A class built from bytes has an empty
            // file name, so its name comes out empty unless Name is set.
            if (name == null)
            {
                name = fileName.Substring(fileName.LastIndexOf(@"\") + 1).Replace(".class", "");
            }
            return name;
        }
        /// <summary>
        /// Leaves hex null, so Load must run before any section or count is read.
        /// </summary>
        public jClass(jJar jar = null)
        {
            this.jar = jar;
        }
        public jClass(jJar jar, String fileName)
        {
            this.jar = jar;
            // Load reads the file and resets every cache; construction itself parses nothing.
            this.Load(fileName);
        }
        /// <summary>
        /// Uses the given array as the class bytes without reading a file. The file name stays
        /// empty, so Save() throws until Save(string) supplies a path.
        /// </summary>
        public jClass(jJar jar, byte[] file)
        {
            this.jar = jar;
            this.fileName = "";
            this.hex = file;
            this.constPool = null;
        }
        /// <summary>
        /// Clearing constPool, the cached offsets, the other parsed sections and the name makes a
        /// second Load parse the new file from the start.
        /// </summary>
        public void Load(String fileName)
        {
            this.fileName = fileName;
            hex = System.IO.File.ReadAllBytes(fileName);
            constPool = null;
            constantByteEnd = interfacesByteEnd = fieldsByteEnd = methodsByteEnd = 0;
            interfaces = null;
            fields = null;
            methods = null;
            attributes = null;
            name = null;
        }
        public void Save()
        {
            // Overwrites the file the bytes were loaded from or last saved to, with every edit
            // made since.
            if (String.IsNullOrEmpty(fileName)) { throw new System.IO.FileNotFoundException("Class has not been loaded"); }
            System.IO.File.WriteAllBytes(fileName, hex);
        }
        public void Save(string newFileName)
        {
            if (String.IsNullOrEmpty(newFileName)) { throw new System.IO.FileNotFoundException("No file specified"); }
            System.IO.File.WriteAllBytes(newFileName, hex);
            // Later calls to Save() write to this new path.
            fileName = newFileName;
        }

        /// <summary>
        /// Combines big-endian bytes into one value by handing them to BitConverter in reverse,
        /// which assumes a little-endian host. For example, join(0x01, 0x2C) gives 300.
        /// </summary>
        public ushort join(byte byte1, byte byte2)
        {
            return (ushort)BitConverter.ToInt16(new byte[] { byte2, byte1 }, 0);
        }
        public uint join(byte byte1, byte byte2, byte byte3)
        {
            return (uint)BitConverter.ToInt32(new byte[] { 0x00, byte3, byte2, byte1 }, 0);
        }
        /// <summary>
        /// Four-byte form, used for attribute lengths and code lengths. For example, bytes 00 00 01
        /// 00 give 256.
        /// </summary>
        public uint join(byte byte1, byte byte2, byte byte3, byte byte4)
        {
            return (uint)BitConverter.ToInt32(new byte[] { byte4, byte3, byte2, byte1 }, 0);
        }
        /// <summary>
        /// Turns a value into big-endian bytes, the inverse of join, with the width chosen by the
        /// caller's cast: split((short)300) gives 01 2C and split(22) gives 00 00 00 16.
        /// </summary>
        private byte[] split(short val)
        {
            return BitConverter.GetBytes(val).Reverse().ToArray();
        }
        private byte[] split(int val)
        {
            return BitConverter.GetBytes(val).Reverse().ToArray();
        }

        /// <summary>
        /// Returns the byte at pos and advances past it.
        /// </summary>
        private byte readByte()
        {
            pos++;
            return hex[pos - 1];
        }
        /// <summary>
        /// Reads a big-endian 16-bit value at pos and moves pos by two. The result is signed, so
        /// bytes FF FF give -1.
        /// </summary>
        private short readByte2()
        {
            pos += 2;
            return BitConverter.ToInt16(new byte[] { hex[pos - 1], hex[pos - 2] }, 0);
        }
        /// <summary>
        /// Reads four big-endian bytes at pos as a signed int and moves pos by four.
        /// </summary>
        private int readByte4()
        {
            pos += 4;
            return BitConverter.ToInt32(new byte[] { hex[pos - 1], hex[pos - 2], hex[pos - 3], hex[pos - 4] }, 0);
        }

        /// <summary>
        /// Writes the constant's bytes (tag, then fields high byte first) directly after the last
        /// pool byte, then raises the pool count, by two for a Long or a Double. Offsets already
        /// cached for later sections move by the bytes inserted.
        /// </summary>
        public void AddConstant(jConstant addConst)
        {
            // Parsing the pool first makes sure constantByteEnd is known, because the insert point
            // is the byte after it.
            ConstantPool.ToString();
            List<byte> hexAdd = new List<byte>();
            // The enum value cast to a byte becomes the tag. The bytes only parse back if it
            // equals the matching Constants tag byte.
            hexAdd.Add((byte)addConst.Tag);
            switch (addConst.Tag)
            {
                case Constants.ConstantType.Class: hexAdd.AddRange(split((short)addConst.Info["NameIndex"])); break;
                // A Double or Long is written as two int halves, high then low, giving 8 bytes
                // after the tag.
                case Constants.ConstantType.Double: hexAdd.AddRange(split((int)addConst.Info["HighBytes"])); hexAdd.AddRange(split((int)addConst.Info["LowBytes"])); break;
                case Constants.ConstantType.Long: hexAdd.AddRange(split((int)addConst.Info["HighBytes"])); hexAdd.AddRange(split((int)addConst.Info["LowBytes"])); break;
                case Constants.ConstantType.Fieldref: hexAdd.AddRange(split((short)addConst.Info["ClassIndex"])); hexAdd.AddRange(split((short)addConst.Info["NameAndTypeIndex"])); break;
                case Constants.ConstantType.Methodref: hexAdd.AddRange(split((short)addConst.Info["ClassIndex"])); hexAdd.AddRange(split((short)addConst.Info["NameAndTypeIndex"])); break;
                case Constants.ConstantType.InterfaceMethodref: hexAdd.AddRange(split((short)addConst.Info["ClassIndex"])); hexAdd.AddRange(split((short)addConst.Info["NameAndTypeIndex"])); break;
                case Constants.ConstantType.String: hexAdd.AddRange(split((short)addConst.Info["StringIndex"])); break;
                case Constants.ConstantType.Integer: hexAdd.AddRange(split((int)addConst.Info["Bytes"])); break;
                case Constants.ConstantType.Float: hexAdd.AddRange(split((int)addConst.Info["Bytes"])); break;
                case Constants.ConstantType.NameAndType: hexAdd.AddRange(split((short)addConst.Info["NameIndex"])); hexAdd.AddRange(split((short)addConst.Info["DescriptorIndex"])); break;
                // The length field is taken from Info["Length"] as given, and each character is
                // cast to one byte. The length must equal the character count for the pool to
                // parse back.
                case Constants.ConstantType.Utf8:
                    hexAdd.AddRange(split(short.Parse(addConst.Info["Length"].ToString())));
                    char[] str = addConst.Info["String"].ToString().ToCharArray();
                    foreach (char strchar in str)
                    {
                        hexAdd.Add((byte)strchar);
                    }
                    break;
            }
            // The new bytes go right after the last pool byte, so they become the last entry, and
            // every later section moves down by hexAdd.Count.
            List<byte> tmphex = new List<byte>(hex);
            tmphex.InsertRange((int)constantByteEnd + 1, hexAdd);
            hex = tmphex.ToArray();
            // Raises the count in bytes 8 and 9. This also makes the cached pool stale, because
            // the getter compares its length with this count.
            ConstantPoolCount++;
            if (addConst.Tag == Constants.ConstantType.Long || addConst.Tag == Constants.ConstantType.Double) { ConstantPoolCount++; }
            // Offsets already computed lie after the pool, so they move by the inserted size. Zero
            // ones stay unknown and are found later from the new bytes. constantByteEnd itself is
            // recomputed by the reparse below.
            if (interfacesByteEnd != 0) { interfacesByteEnd += hexAdd.Count; }
            if (fieldsByteEnd != 0) { fieldsByteEnd += hexAdd.Count; }
            if (methodsByteEnd != 0) { methodsByteEnd += hexAdd.Count; }
            // Reparsing sets constantByteEnd to the new last byte and yields a pool whose last
            // slot is the new constant. AddMethod relies on this when it reads ConstantPool.Length
            // - 1.
            ConstantPool.ToString();
        }
        public ConstantCollection ConstantPool
        {
            get
            {
                // The cache is reused only while its length still equals the count stored in the
                // bytes. Once AddConstant changes that count, the whole pool is parsed again.
                if (constPool != null && constPool.Length == this.ConstantPoolCount) { return constPool; }
                uint start = GetTickCount();
                List<jConstant> tmp = new List<jConstant>();
                tmp.Add(null);
                int i = 0;
                // A pool count of N holds entries 1 to N-1, so parsing stops when i reaches N-1.
                // For example, a count of 5 reads entries until i is 4.
                int limit = this.ConstantPoolCount - 1;
                // Entries start at byte 10, after the 4-byte magic, the minor and major versions
                // and the 2-byte pool count.
                pos = 10;
                do
                {
                    jConstant tmpConst = new jConstant(this);
                    tmpConst.hexStart = pos;
                    byte thisByte = readByte();
                    switch (thisByte)
                    {
                        case Constants.CLASS: tmpConst.Info.Add("NameIndex", readByte2()); tmpConst.Tag = Constants.ConstantType.Class; break;
                        // A Double or Long takes two pool slots. The same object is added here and
                        // again after the switch, and i advances twice, so the following entry
                        // gets the next free index.
                        case Constants.DOUBLE: tmpConst.Info.Add("HighBytes", readByte4()); tmpConst.Info.Add("LowBytes", readByte4()); tmpConst.Tag = Constants.ConstantType.Double; tmp.Add(tmpConst); i++; break;
                        case Constants.LONG: tmpConst.Info.Add("HighBytes", readByte4()); tmpConst.Info.Add("LowBytes", readByte4()); tmpConst.Tag = Constants.ConstantType.Long; tmp.Add(tmpConst); i++; break;
                        case Constants.FIELDREF: tmpConst.Info.Add("ClassIndex", readByte2()); tmpConst.Info.Add("NameAndTypeIndex", readByte2()); tmpConst.Tag = Constants.ConstantType.Fieldref; break;
                        case Constants.METHODREF: tmpConst.Info.Add("ClassIndex", readByte2()); tmpConst.Info.Add("NameAndTypeIndex", readByte2()); tmpConst.Tag = Constants.ConstantType.Methodref; break;
                        case Constants.INTERFACEMETHODREF: tmpConst.Info.Add("ClassIndex", readByte2()); tmpConst.Info.Add("NameAndTypeIndex", readByte2()); tmpConst.Tag = Constants.ConstantType.InterfaceMethodref; break;
                        case Constants.STRING: tmpConst.Info.Add("StringIndex", readByte2()); tmpConst.Tag = Constants.ConstantType.String; break;
                        case Constants.INTEGER: tmpConst.Info.Add("Bytes", readByte4()); tmpConst.Tag = Constants.ConstantType.Integer; break;
                        case Constants.FLOAT: tmpConst.Info.Add("Bytes", readByte4()); tmpConst.Tag = Constants.ConstantType.Float; break;
                        case Constants.NAMEANDTYPE: tmpConst.Info.Add("NameIndex", readByte2()); tmpConst.Info.Add("DescriptorIndex", readByte2()); tmpConst.Tag = Constants.ConstantType.NameAndType; break;
                        // A MethodHandle stores a one-byte reference kind followed by a two-byte
                        // index.
                        case Constants.METHODHANDLE: tmpConst.Info.Add("ReferenceKind", readByte()); tmpConst.Info.Add("ReferenceIndex", readByte2()); tmpConst.Tag = Constants.ConstantType.MethodHandle; break;
                        case Constants.METHODTYPE: tmpConst.Info.Add("DescriptorIndex", readByte2()); tmpConst.Tag = Constants.ConstantType.MethodType; break;
                        case Constants.DYNAMIC: tmpConst.Info.Add("BootstrapMethodAttrIndex", readByte2()); tmpConst.Info.Add("NameAndTypeIndex", readByte2()); tmpConst.Tag = Constants.ConstantType.Dynamic; break;
                        case Constants.INVOKEDYNAMIC: tmpConst.Info.Add("BootstrapMethodAttrIndex", readByte2()); tmpConst.Info.Add("NameAndTypeIndex", readByte2()); tmpConst.Tag = Constants.ConstantType.InvokeDynamic; break;
                        case Constants.MODULE: tmpConst.Info.Add("NameIndex", readByte2()); tmpConst.Tag = Constants.ConstantType.Module; break;
                        case Constants.PACKAGE: tmpConst.Info.Add("NameIndex", readByte2()); tmpConst.Tag = Constants.ConstantType.Package; break;
                        // The byte count is read first, then each byte becomes one char, so a
                        // character stored as several bytes comes back as several chars.
                        case Constants.UTF8:
                            int len = readByte2();
                            tmpConst.Info.Add("Length", len);
                            StringBuilder s = new StringBuilder();
                            for (int y = 0; y < len; y++)
                            {
                                s.Append(Convert.ToChar(readByte()));
                            }
                            tmpConst.Info.Add("String", s.ToString());
                            tmpConst.Tag = Constants.ConstantType.Utf8;
                            break;
                    }
                    // The pool index is i + 1, taken before i is incremented.
                    tmpConst.Index = i + 1;
                    tmp.Add(tmpConst);
                    i++;
                } while (i != limit);
                // pos is one past the last pool byte, so constantByteEnd is the last byte itself.
                // The class access flags follow at + 1 and + 2.
                constantByteEnd = (pos - 1);
                constPool = new ConstantCollection(tmp.ToArray());
                constantGrabTime = (GetTickCount() - start);
                return constPool;
            }
        }
        public String[] Interfaces
        {
            get
            {
                if (interfaces != null) { return interfaces; }
                uint start = GetTickCount();
                // The interfaces table starts after the access flags, this class, super class and
                // the interface count, 8 bytes past the pool end, so that end must be known.
                if (constantByteEnd == 0) { ConstantPool.ToString(); }
                int interfaceBytes = this.InterfaceCount()*2; //*2 to get byte size
                List<String> tmp = new List<string>();
                tmp.Add(null);
                // Entries start at constantByteEnd + 9, two bytes each, and are kept as the
                // decimal text of the pool index: bytes 00 07 give "7".
                for (long i = constantByteEnd+9; i < constantByteEnd+9+interfaceBytes; i=i+2)
                {
                    tmp.Add(this.join(hex[i],hex[i+1]).ToString());
                }
                interfacesGrabTime = (GetTickCount() - start);
                interfaces = tmp.ToArray();
                return interfaces;
            }
        }
        /// <summary>
        /// Returns the last byte of the interfaces table. For example, a pool end of 100 and 2
        /// interfaces give 112, with entries at 109-110 and 111-112. With no interfaces this is
        /// constantByteEnd + 8, the last byte of the count.
        /// </summary>
        private long InterfacesByteEnd()
        {
            if (constantByteEnd == 0) { ConstantPool.ToString(); }
            return constantByteEnd + 8 + (this.InterfaceCount() * 2);
        }
        public FieldCollection Fields
        {
            get
            {
                if (fields != null) { return fields; }
                // The pool is parsed first so that constPool and constantByteEnd are set before
                // the later offsets are derived.
                if (constPool == null) { constPool = ConstantPool; }
                uint start = GetTickCount();
                // The field count sits at interfacesByteEnd + 1 and + 2, so the first field starts
                // at + 3.
                if (interfacesByteEnd == 0) { this.interfacesByteEnd = InterfacesByteEnd(); }
                int skip = 0;
                int fCount = 0;
                int fieldCount = this.FieldCount();
                List<jField> field = new List<jField>();
                field.Add(null);
                // The loop steps one byte at a time. skip passes over the rest of each field, so i
                // lands on the first byte of the next field.
                for (long i = (interfacesByteEnd + 3); i < hex.Length; i++)
                {
                    if (skip > 0) { skip--; continue; }
                    // The count is checked only at a field start, so the loop stops right after
                    // the last field. With no fields it stops at once with an empty list.
                    if (fieldCount == fCount) { break; }
                    jField thisField = new jField(this);
                    thisField.Index = fCount + 1;
                    // The flags are also kept as four hex digits; bytes 00 09 give "0009".
                    thisField.AccessFlags = hex[i].ToString("X2") + hex[i + 1].ToString("X2");
                    // The readable form is built from the 16-bit flags' decimal text. For
                    // example, bytes 0x00 and 0x09 give "9".
                    thisField.AccessFlagsReadable = fieldAccessFlagsToReadable(join(hex[i], hex[i + 1]).ToString());
                    thisField.NameIndex = join(hex[i + 2], hex[i + 3]);
                    thisField.DescriptorIndex = join(hex[i + 4], hex[i + 5]);
                    thisField.AttributesCount = join(hex[i + 6], hex[i + 7]);
                    // skip covers the 7 remaining header bytes, and each attribute adds its own 6
                    // + length below.
                    skip = 7;
                    List<DefaultAttribute> atbr = new List<DefaultAttribute>();
                    int aCount = 0;
                    // Every field attribute is stored as a ConstantValue with its body bytes as
                    // chars, whatever its name. Unlike method attributes, this list has no null
                    // slot 0.
                    for (long a = (i + 8); a < hex.Length; a++)
                    {
                        if (aCount == thisField.AttributesCount) { break; }
                        ConstantValue attrConVal = new ConstantValue(this);
                        attrConVal.hexStart = a;
                        attrConVal.NameIndex = join(hex[a], hex[a + 1]);
                        attrConVal.Length = join(hex[a + 2], hex[a + 3], hex[a + 4], hex[a + 5]);
                        for (long aI = a + 6; aI < (a + 6 + attrConVal.Length); aI++)
                        {
                            attrConVal.Info += Convert.ToChar(hex[aI]);
                        }
                        skip += (short)(6 + attrConVal.Length);
                        // Moves a to the attribute's last byte, and the loop's a++ steps onto the
                        // next attribute, a move of 6 + length in all. For example, a 2-byte body
                        // moves a by 8.
                        a += (5 + attrConVal.Length);
                        atbr.Add(attrConVal);
                        aCount++;
                    }
                    fCount++;
                    thisField.Attributes = atbr.ToArray();
                    field.Add(thisField);
                }
                fieldsGrabTime = (GetTickCount() - start);
                this.fields = new FieldCollection(field.ToArray());
                return fields;
            }
        }
        /// <summary>
        /// Walks the fields table the same way as Fields, without building objects, and returns its
        /// last byte, the byte before the method count. With no fields that is interfacesByteEnd +
        /// 2, the last byte of the field count. If the bytes end before all fields are passed,
        /// returnVal stays 0 and -1 is returned.
        /// </summary>
        public long FieldsByteEnd()
        {
            if (interfacesByteEnd == 0) { interfacesByteEnd = InterfacesByteEnd(); }
            int skip = 0;
            int fCount = 0;
            int fieldCount = this.FieldCount();
            long returnVal = 0;
            for (long i = (interfacesByteEnd + 3); i < hex.Length; i++)
            {
                if (skip > 0) { skip--; continue; }
                if (fieldCount == fCount) { returnVal = i; break; }
                skip = 7;
                int aCount = 0;
                // Finding the end needs only the attribute count at + 6 and + 7 and each
                // attribute's length at + 2 to + 5.
                int attributesCount = this.join(hex[i + 6], hex[i + 7]);
                for (long a = (i + 8); a < hex.Length; a++)
                {
                    if (aCount == attributesCount) { break; }
                    // The length is read twice, once to grow skip and once to move a, so both move
                    // by 6 + length overall.
                    skip += (short)(6 + join(hex[a + 2], hex[a + 3], hex[a + 4], hex[a + 5]));
                    a += (5 + join(hex[a + 2], hex[a + 3], hex[a + 4], hex[a + 5]));
                    aCount++;
                }
                fCount++;
            }
            return returnVal - 1;
        }
        public MethodCollection Methods
        {
            get
            {
                if (methods != null) { return methods; }
                // The pool must be parsed here, because attribute names are looked up in constPool
                // below.
                if (constPool == null) { constPool = ConstantPool; }
                uint start = GetTickCount();
                // The method count sits right after the fields table, at fieldsByteEnd + 1 and +
                // 2, and the first method starts at + 3.
                if (fieldsByteEnd == 0) { this.fieldsByteEnd = FieldsByteEnd(); }
                int skip = 0;
                int mCount = 0;
                int methodCount = this.MethodCount;
                List<jMethod> method = new List<jMethod>();
                method.Add(null);
                // One listing builder serves every Code attribute in the class and is cleared
                // after each, so each CodeStr holds only its own method's instructions.
                StringBuilder listing = new StringBuilder();
                for (long i = (fieldsByteEnd + 3); i < hex.Length; i++)
                {
                    if (skip > 0) { skip--; continue; }
                    // On reaching the count, methodsByteEnd is also set here to the byte before
                    // the class attribute count, so later readers need not walk the methods again.
                    if (methodCount == mCount) { methodsByteEnd = i - 1; break; }
                    jMethod thisMethod = new jMethod(this);
                    thisMethod.Index = mCount + 1;
                    // AccessFlagsShort keeps the raw 16-bit flags, and AddMethod writes them back
                    // from this value.
                    thisMethod.AccessFlagsShort = this.join(hex[i], hex[i + 1]);
                    thisMethod.AccessFlags = hex[i].ToString("X2") + hex[i + 1].ToString("X2");
                    thisMethod.AccessFlagsReadable = methodAccessFlagsToReadable(join(hex[i], hex[i + 1]).ToString());
                    thisMethod.NameIndex = this.join(hex[i + 2], hex[i + 3]);
                    thisMethod.DescriptorIndex = this.join(hex[i + 4], hex[i + 5]);
                    thisMethod.AttributesCount = this.join(hex[i + 6], hex[i + 7]);
                    // skip covers the other 7 header bytes, and every attribute branch below adds
                    // 6 + its length. aSkip does the same for the inner loop, one less, because
                    // that loop's own o++ covers the attribute's first byte.
                    skip = 7;
                    List<DefaultAttribute> atbr = new List<DefaultAttribute>();
                    // Slot 0 of a method's attribute list is null, unlike the field and class
                    // attribute arrays.
                    atbr.Add(null);
                    int aCount = 0;
                    int aSkip = 0;
                    for (long o = (i + 8); o < hex.Length; o++)
                    {
                        if (aSkip > 0) { aSkip--; continue; }
                        if (aCount == thisMethod.AttributesCount) { break; }
                        ushort attrNameIndex = join(hex[o], hex[o + 1]);
                        // Attributes are dispatched by the Utf8 text their name index points to.
                        // Any other name adds nothing to atbr and is skipped by its length.
                        if (constPool[attrNameIndex].ToString() == "Code")
                        {

                            // Code attribute layout from o: name 2 bytes, length 4, max stack 2,
                            // max locals 2, code length 4, then the bytecode at o + 14.
                            Code attrCode = new Code(this);
                            attrCode.NameIndex = attrNameIndex;
                            attrCode.Length = this.join(hex[o + 2], hex[o + 3], hex[o + 4], hex[o + 5]);
                            attrCode.MaxStack = this.join(hex[o + 6], hex[o + 7]);
                            attrCode.MaxLocals = this.join(hex[o + 8], hex[o + 9]);
                            attrCode.CodeLength = this.join(hex[o + 10], hex[o + 11], hex[o + 12], hex[o + 13]);
                            // The bytecode must fit inside the loaded bytes; otherwise parsing
                            // stops with IndexOutOfRangeException before anything is copied.
                            if (o + 14 + attrCode.CodeLength > hex.Length) { throw new IndexOutOfRangeException("Code length exceeds class file size"); }
                            attrCode.CodeByte = new byte[attrCode.CodeLength];
                            // extraBytes counts the operand bytes still to pass for the current
                            // instruction, and zero means the next byte is an opcode. extraVarInts
                            // lets the remaining operand bytes count down without decoding,
                            // because all operands are read at the first operand byte.
                            int extraBytes = 0;
                            int extraVarInts = 0;
                            byte thisOpcode = 0x00;
                            // LineNumer gets a running instruction number starting at 1, not a
                            // source line.
                            int lineNumber = 1;
                            List<jInstruction> thisOpcodeList = new List<jInstruction>();
                            thisOpcodeList.Add(null);
                            // doIinc marks a wide iinc, so that its iinc part is added as a second
                            // instruction when the next byte comes.
                            bool doIinc = false;
                            for (long opH = (o + 14); opH < (o + 14 + attrCode.CodeLength); opH++)
                            {
                                attrCode.CodeByte[opH - (o + 14)] = hex[opH];
                                if (extraBytes == 0)
                                {
                                    thisOpcode = hex[opH];
                                    thisOpcodeList.Add(new jInstruction(this, hex[opH], thisMethod));
                                    // HexPos is the pc, the offset from the start of the bytecode
                                    // rather than from the file.
                                    thisOpcodeList.Last().HexPos = opH - o - 14;
                                    thisOpcodeList.Last().LineNumer = lineNumber;
                                    // Count > 2 means a previous real instruction exists, since
                                    // slot 0 is null, so the first instruction gets no links.
                                    if (thisOpcodeList.Count > 2)
                                    {
                                        thisOpcodeList.Last().PreviousInstrucion = thisOpcodeList[thisOpcodeList.Count - 2];
                                        thisOpcodeList[thisOpcodeList.Count - 2].NextInstrucion = thisOpcodeList.Last();
                                    }
                                    lineNumber++;
                                    // The operand byte count comes from a table indexed by opcode.
                                    // The two switch instructions below have variable size and
                                    // replace it.
                                    int extraOpcode = Constants.OpcodeOperands[hex[opH]];
                                    // tableswitch and lookupswitch pad to the next pc that is a
                                    // multiple of 4, then hold 4-byte values: default, low, high
                                    // and one offset a case, or default, npairs and a match and
                                    // an offset a pair. The bytes are passed over, not decoded.
                                    if (thisOpcode == Constants.TABLESWITCH || thisOpcode == Constants.LOOKUPSWITCH)
                                    {
                                        // table is the file offset of the first 4-byte value: the
                                        // pc after the opcode is padded up to a multiple of 4. For
                                        // example, pc 0 gives opH + 4 and pc 3 gives opH + 1.
                                        long table = opH + 4 - thisOpcodeList.Last().HexPos % 4;
                                        long second = (int)join(hex[table + 4], hex[table + 5], hex[table + 6], hex[table + 7]);
                                        // values counts the 4-byte values after the padding. A
                                        // tableswitch with low 0 and high 2 has 3 + 3 = 6, and a
                                        // lookupswitch with 2 pairs has 2 + 4 = 6.
                                        long values = thisOpcode == Constants.TABLESWITCH
                                            ? 3 + ((int)join(hex[table + 8], hex[table + 9], hex[table + 10], hex[table + 11]) - second + 1)
                                            : 2 + 2 * second;
                                        // The operand bytes are the padding plus 4 per value. For
                                        // a tableswitch at pc 0 with 6 values this is 4 - 1 + 24 =
                                        // 27, so the whole instruction takes 28 bytes.
                                        extraOpcode = (int)(table - opH - 1 + 4 * values);
                                    }
                                    if (thisOpcode == Constants.WIDE)
                                    {
                                        if (hex[opH + 1] == Constants.IINC)
                                        {
                                            // Five bytes follow wide here: the iinc opcode, a
                                            // 2-byte local index and a 2-byte constant.
                                            extraBytes = 5;
                                            extraVarInts = 0;
                                            doIinc = true;
                                        }
                                    }
                                    // An instruction with operands is added to the listing only
                                    // after its last operand byte. One without operands is listed
                                    // at once.
                                    if (extraOpcode > 0) { extraBytes = extraOpcode; extraVarInts = 0; }
                                    else { listing.Append(thisOpcodeList.Last().ToString() + "\n"); }
                                }
                                else
                                {
                                    if (extraVarInts == 0)
                                    {
                                        // With two or three operand types, each operand is read in
                                        // turn from this first operand byte, and plus tracks how
                                        // far the earlier ones reached.
                                        if (Constants.OpcodeTypes[thisOpcode].Count > 1)
                                        {
                                            int c = 0;
                                            uint op1 = 0;
                                            uint op2 = 0;
                                            uint op3 = 0;
                                            int plus = 0;
                                            if (Constants.OpcodeTypes[thisOpcode][c] == Constants.Vars.Byte) { op1 = hex[opH]; plus++; }
                                            else if (Constants.OpcodeTypes[thisOpcode][c] == Constants.Vars.Short) { op1 = this.join(hex[opH], hex[opH + 1]); plus += 2; }
                                            else if (Constants.OpcodeTypes[thisOpcode][c] == Constants.Vars.Int) { op1 = this.join(hex[opH], hex[opH + 1], hex[opH + 2], hex[opH + 3]); plus += 4; }
                                            c++;
                                            if (Constants.OpcodeTypes[thisOpcode][c] == Constants.Vars.Byte) { op2 = hex[opH + plus]; plus++; }
                                            else if (Constants.OpcodeTypes[thisOpcode][c] == Constants.Vars.Short) { op2 = this.join(hex[opH + plus], hex[opH + 1 + plus]); plus += 2; }
                                            else if (Constants.OpcodeTypes[thisOpcode][c] == Constants.Vars.Int) { op2 = this.join(hex[opH + plus], hex[opH + 1 + plus], hex[opH + 2 + plus], hex[opH + 3 + plus]); plus += 4; }
                                            if (Constants.OpcodeTypes[thisOpcode].Count > 2)
                                            {
                                                c++;
                                                if (Constants.OpcodeTypes[thisOpcode][c] == Constants.Vars.Byte) { op3 = hex[opH + plus]; }
                                                else if (Constants.OpcodeTypes[thisOpcode][c] == Constants.Vars.Short) { op3 = this.join(hex[opH + plus], hex[opH + 1 + plus]); }
                                                else if (Constants.OpcodeTypes[thisOpcode][c] == Constants.Vars.Int) { op3 = this.join(hex[opH + plus], hex[opH + 1 + plus], hex[opH + 2 + plus], hex[opH + 3 + plus]); }
                                                thisOpcodeList[thisOpcodeList.Count - 1].Params = new uint[3] { op1, op2, op3 };
                                            }
                                            else { thisOpcodeList[thisOpcodeList.Count - 1].Params = new uint[2] { op1, op2 }; }
                                        }
                                        else if (thisOpcode == Constants.WIDE) {
                                            // The byte after wide is the iinc opcode. It becomes
                                            // its own instruction at the next pc, with two 16-bit
                                            // operands read from the four bytes after it.
                                            if (doIinc) { 
                                                thisOpcodeList.Add(new jInstruction(this, hex[opH], thisMethod));
                                                thisOpcodeList.Last().HexPos = opH - o - 14;
                                                thisOpcodeList.Last().LineNumer = lineNumber;
                                                if (thisOpcodeList.Count > 2)
                                                {
                                                    thisOpcodeList.Last().PreviousInstrucion = thisOpcodeList[thisOpcodeList.Count - 2];
                                                    thisOpcodeList[thisOpcodeList.Count - 2].NextInstrucion = thisOpcodeList.Last();
                                                }
                                                lineNumber++;
                                                thisOpcodeList.Last().Params = new uint[2] { join(hex[opH + 1], hex[opH + 2]), join(hex[opH + 3], hex[opH + 4]) };
                                                doIinc = false;
                                            } 
                                        }
                                        else if (Constants.OpcodeTypes[thisOpcode].Count == 1)
                                        {
                                            // A single operand's width is the operand byte count
                                            // held in extraBytes, read big-endian into Params[0].
                                            uint val = 0;
                                            if (extraBytes == 1) { val = hex[opH]; }
                                            else if (extraBytes == 2) { val = this.join(hex[opH], hex[opH + 1]); }
                                            else if (extraBytes == 3) { val = this.join(hex[opH], hex[opH + 1], hex[opH + 2]); }
                                            else if (extraBytes == 4) { val = this.join(hex[opH], hex[opH + 1], hex[opH + 2], hex[opH + 3]); }
                                            thisOpcodeList[thisOpcodeList.Count - 1].Params = new uint[1] { val };
                                        }
                                        // extraVarInts is set one above the value extraBytes will
                                        // have after the decrement below, so the decode branch is
                                        // not entered again before this instruction ends.
                                        extraVarInts = extraBytes;
                                    }
                                    else { extraVarInts--; }
                                    extraBytes--;
                                    // The instruction is complete once its last operand byte is
                                    // passed, so it is listed then. For example, an opcode with 2
                                    // operand bytes is listed at the second operand byte.
                                    if (extraBytes == 0) { listing.Append(thisOpcodeList.Last().ToString() + "\n"); continue; }
                                }
                            }
                            if (thisOpcodeList.Count > 2)
                            {
                                thisOpcodeList.Last().PreviousInstrucion = thisOpcodeList[thisOpcodeList.Count - 2];
                                thisOpcodeList[thisOpcodeList.Count - 2].NextInstrucion = thisOpcodeList.Last();
                            }
                            attrCode.Instructions = new InstructionCollection(thisOpcodeList.ToArray());
                            // Drops the trailing newline after the last listed instruction.
                            attrCode.CodeStr = listing.ToString().Substring(0, listing.Length - 1);
                            listing.Clear();
                            // cHex is the first byte after the bytecode: the 2-byte exception
                            // table length, then 8 bytes per entry holding start pc, end pc,
                            // handler pc and catch type.
                            long cHex = (o + 14 + attrCode.CodeLength);
                            attrCode.ExceptionTableLength = this.join(hex[cHex], hex[cHex + 1]);
                            List<jExceptionTable> ET = new List<jExceptionTable>();
                            ET.Add(null);
                            for (long expT = (cHex + 2); expT < cHex + 2 + (attrCode.ExceptionTableLength * 8); expT += 8)
                            {
                                jExceptionTable thisET = new jExceptionTable(this);
                                thisET.StartPc = (short)this.join(hex[expT], hex[expT + 1]);
                                thisET.EndPc = (short)this.join(hex[expT + 2], hex[expT + 3]);
                                thisET.HandlerPc = (short)this.join(hex[expT + 4], hex[expT + 5]);
                                thisET.CatchType = (short)this.join(hex[expT + 6], hex[expT + 7]);
                                ET.Add(thisET);
                            }
                            attrCode.ExceptionTable = ET.ToArray();
                            // The Code attribute's own attribute count comes after the table. Each
                            // nested attribute is kept as a raw ConstantValue, like field
                            // attributes, but with a null slot 0.
                            cHex = cHex + 2 + (attrCode.ExceptionTableLength * 8);
                            attrCode.AttributesCount = this.join(hex[cHex], hex[cHex + 1]);
                            int aNumb = 0;
                            List<DefaultAttribute> codeAtt = new List<DefaultAttribute>();
                            codeAtt.Add(null);
                            for (long cAttr = (cHex + 2); cAttr < (hex.Length); cAttr++)
                            {
                                if (aNumb == attrCode.AttributesCount) { break; }
                                ConstantValue attrConVal = new ConstantValue(this);
                                attrConVal.NameIndex = this.join(hex[cAttr], hex[cAttr + 1]);
                                attrConVal.Length = this.join(hex[cAttr + 2], hex[cAttr + 3], hex[cAttr + 4], hex[cAttr + 5]);
                                for (long aI = cAttr + 6; aI < cAttr + 6 + attrConVal.Length; aI++)
                                {
                                    attrConVal.Info += Convert.ToChar(hex[aI]);
                                }
                                // Moves cAttr to the attribute's last byte, and the loop's
                                // increment steps onto the next one.
                                cAttr += (ushort)(5 + attrConVal.Length);
                                codeAtt.Add(attrConVal);
                                aNumb++;
                            }
                            attrCode.Attributes = codeAtt.ToArray();
                            // The whole Code attribute is skipped by its length field, which
                            // covers everything after the 6-byte header, so the nested parsing
                            // above does not move either loop.
                            skip += (int)(6 + attrCode.Length);
                            aSkip += (int)(5 + attrCode.Length);
                            atbr.Add(attrCode);
                        }
                        else if (constPool[attrNameIndex].ToString() == "Exceptions")
                        {
                            Exceptions attrExcep = new Exceptions(this);
                            attrExcep.NameIndex = attrNameIndex;
                            attrExcep.Length = this.join(hex[o + 2], hex[o + 3], hex[o + 4], hex[o + 5]);
                            // The Exceptions body is a 2-byte count followed by one 2-byte pool
                            // index per thrown class, starting at o + 8.
                            attrExcep.NumberOfExceptions = this.join(hex[o + 6], hex[o + 7]);
                            List<ushort> et = new List<ushort>();
                            for (int iEx = 8; iEx < (8 + (attrExcep.NumberOfExceptions * 2)); iEx += 2)
                            {
                                et.Add(this.join(hex[o + iEx], hex[o + iEx + 1]));
                            }
                            skip += (short)(6 + attrExcep.Length);
                            aSkip += (short)(5 + attrExcep.Length);
                            attrExcep.ExceptionTable = et.ToArray();
                            atbr.Add(attrExcep);
                        }
                        else if (constPool[attrNameIndex].ToString() == "Synthetic")
                        {
                            Synthetic attrSynth = new Synthetic(this);
                            attrSynth.NameIndex = attrNameIndex;
                            attrSynth.Length = this.join(hex[o + 2], hex[o + 3], hex[o + 4], hex[o + 5]);
                            skip += (short)(6 + attrSynth.Length);
                            aSkip += (short)(5 + attrSynth.Length);
                            atbr.Add(attrSynth); // nothing more cus there are no tables
                        }
                        else if (constPool[attrNameIndex].ToString() == "Deprecated")
                        {
                            Deprecated attrDepri = new Deprecated(this);
                            attrDepri.NameIndex = attrNameIndex;
                            attrDepri.Length = this.join(hex[o + 2], hex[o + 3], hex[o + 4], hex[o + 5]);
                            skip += (short)(6 + attrDepri.Length);
                            aSkip += (short)(5 + attrDepri.Length);
                            atbr.Add(attrDepri); // nothing more cus there are no tables
                        }
                        else
                        {
                            uint otherLength = this.join(hex[o + 2], hex[o + 3], hex[o + 4], hex[o + 5]);
                            skip += (int)(6 + otherLength);
                            aSkip += (int)(5 + otherLength);
                        }
                        // aCount counts every attribute, listed or not, so the loop ends after
                        // AttributesCount entries.
                        aCount++;
                    }
                    mCount++;
                    thisMethod.Attributes = atbr.ToArray();
                    method.Add(thisMethod);
                }
                methodsGrabTime = (GetTickCount() - start);
                this.methods = new MethodCollection(method.ToArray());
                return methods;
            }
        }
        /// <summary>
        /// Same walk as Methods without parsing. It returns the byte before the class attribute
        /// count: AttributeCount reads at +1 and +2, and AddMethod inserts at +1.
        /// </summary>
        public long MethodsByteEnd()
        {
            
            if (fieldsByteEnd == 0) { fieldsByteEnd = FieldsByteEnd(); }
            long skip = 0;
            int mCount = 0;
            int methodCount = this.MethodCount;
            long returnVal = 0;
            for (long i = (fieldsByteEnd + 3); i < hex.Length; i++)
            {
                if (skip > 0) { skip--; continue; }
                if (methodCount == mCount) { returnVal = i; break; }
                int attributesCount = this.join(hex[i + 6], hex[i + 7]);
                skip = 7;
                int aCount = 0;
                for (long o = (i + 8); o < hex.Length; o++)
                {
                    if (aCount == attributesCount) { break; }
                    // Each attribute moves skip and o by 6 + the length read from the four bytes
                    // after its name.
                    skip += 6 + join(hex[o + 2], hex[o + 3], hex[o + 4], hex[o + 5]);
                    o += 5 + join(hex[o + 2], hex[o + 3], hex[o + 4], hex[o + 5]);
                    aCount++;
                }
                mCount++;
            }
            return returnVal - 1;
        }
        /// <summary>
        /// Appends a method at the end of the methods table. Missing name, descriptor and "Code"
        /// strings are added to the pool first; each AddConstant moves methodsByteEnd with the
        /// bytes it inserts.
        /// </summary>
        public void AddMethod(jMethod addMethod)
        {
            // The insert point must be known before any constant is added, because AddConstant
            // shifts only end offsets that are already computed.
            if (methodsByteEnd == 0) { methodsByteEnd = MethodsByteEnd(); }
            // A null lookup result gives -1, which triggers adding the name as a new Utf8
            // constant.
            addMethod.NameIndex = (int)(constPool.LookupUtf8(addMethod.name)?.Index ?? -1);
            // The method count is read before constants are added. They do not change it, and the
            // raised count is written back only at the end.
            int metCount = MethodCount;
            if (addMethod.NameIndex == -1)
            {
                jConstant tmpConst = new jConstant(this);
                tmpConst.Tag = Constants.ConstantType.Utf8;
                tmpConst.Info.Add("String", addMethod.name);
                tmpConst.Info.Add("Length", addMethod.name.Length);
                AddConstant(tmpConst);
                // The reparsed pool ends with the new Utf8 entry, so that entry's index is Length
                // - 1.
                addMethod.NameIndex = (this.ConstantPool.Length - 1);
            }
            addMethod.DescriptorIndex = (int)(constPool.LookupUtf8(addMethod.descriptor)?.Index ?? -1);
            if (addMethod.DescriptorIndex == -1)
            {
                jConstant tmpConst = new jConstant(this);
                tmpConst.Tag = Constants.ConstantType.Utf8;
                tmpConst.Info.Add("String", addMethod.descriptor);
                tmpConst.Info.Add("Length", addMethod.descriptor.Length);
                AddConstant(tmpConst);
                addMethod.DescriptorIndex = (this.ConstantPool.Length - 1);
            }

            List<byte> hexAdd = new List<byte>();
            // The method header is flags, name index, descriptor index and attribute count, each
            // two bytes big-endian. AttributesCount is written as set on the method, not taken
            // from the Attributes array.
            hexAdd.AddRange(split((short)addMethod.AccessFlagsShort));
            hexAdd.AddRange(split((short)addMethod.NameIndex));
            hexAdd.AddRange(split((short)addMethod.DescriptorIndex));
            hexAdd.AddRange(split((short)addMethod.AttributesCount));

            foreach (DefaultAttribute a in addMethod.Attributes)
            {
                // Code, Exceptions, Synthetic and Deprecated attributes are written. Other
                // attribute types in the list produce no bytes, but they are still included in
                // AttributesCount.
                if (a.GetType().Equals(typeof(Code)))
                {
                    Code cde = (Code)a;
                    if (cde.CodeByte == null)
                    {
                        List<byte> opByte = new List<byte>();
                        // Each line holds an opcode name followed by space-separated decimal
                        // operands, written at the width OpcodeTypes gives. For example, a Short
                        // operand 300 becomes 01 2C.
                        string[] codeStr = cde.CodeStr.Split('\n');
                        foreach (string ops in codeStr)
                        {
                            // A blank line, such as one after a trailing newline, holds no
                            // instruction.
                            if (ops.Length == 0) { continue; }
                            string[] parts = ops.Split(' ');
                            int op = -1;
                            // The name is compared with all 256 names, and when several match, the
                            // last index wins.
                            for (int u = 0; u < 256; u++)
                            {
                                if (parts[0] == Constants.Opcode_Names[u])
                                {
                                    op = u;
                                }
                            }
                            opByte.Add((byte)op);
                            if (Constants.OpcodeEntryTypes[op] != Constants.EntryTypes.None)
                            {
                                // parts[p] is matched with OpcodeTypes[op][p - 1], since
                                // OpcodeTypes lists the operands from index 0.
                                for (int p = 1; p < parts.Length; p++)
                                {
                                    if (Constants.OpcodeTypes[op][p - 1] == Constants.Vars.Byte) { opByte.Add(byte.Parse(parts[p])); }
                                    if (Constants.OpcodeTypes[op][p - 1] == Constants.Vars.Short) { opByte.AddRange(split(short.Parse(parts[p]))); }
                                    if (Constants.OpcodeTypes[op][p - 1] == Constants.Vars.Int) { opByte.AddRange(split(int.Parse(parts[p]))); }
                                }
                            }
                        }
                        cde.CodeByte = opByte.ToArray();
                    }
                    jConstant code = constPool.LookupUtf8("Code");
                    long lookup = -1;
                    if (code == null) { 
                    jConstant tmpConst = new jConstant(this);
                    tmpConst.Tag = Constants.ConstantType.Utf8;
                    tmpConst.Info.Add("String", "Code");
                    tmpConst.Info.Add("Length", "Code".Length);
                    AddConstant(tmpConst);
                    lookup = (this.ConstantPool.Length - 1);
                    }else{
                        lookup = code.Index;
                    }
                    cde.NameIndex = (ushort)lookup;
                    hexAdd.AddRange(split((short)cde.NameIndex));
                    // Null tables are replaced with empty arrays, so the length sum and the loops
                    // below can run.
                    if (cde.ExceptionTable == null) { cde.ExceptionTable = new jExceptionTable[0]; }
                    if (cde.Attributes == null) { cde.Attributes = new DefaultAttribute[0]; }
                    // The length field written excludes the 6-byte header: 12 + code bytes + 8 per
                    // exception entry + 8 per attribute. For example, 10 code bytes and empty
                    // tables give 22.
                    hexAdd.AddRange(split(12 + cde.CodeByte.Length + (cde.ExceptionTable.Length * 8) + (cde.Attributes.Length * 8)));
                    // The body follows the order the Methods parser reads: max stack, max locals,
                    // code length, bytecode, exception table, attribute count. The 12 in the
                    // length is 2 + 2 + 4 + 2 + 2 for those fixed fields.
                    hexAdd.AddRange(split((short)cde.MaxStack));
                    hexAdd.AddRange(split((short)cde.MaxLocals));
                    hexAdd.AddRange(split(cde.CodeByte.Length));
                    hexAdd.AddRange(cde.CodeByte);
                    // The count is written from ExceptionTableLength and the entries from the
                    // ExceptionTable array. The two must match for the Methods parser to read the
                    // entries back.
                    hexAdd.AddRange(split((short)cde.ExceptionTableLength));
                    foreach (jExceptionTable tabl in cde.ExceptionTable)
                    {
                        hexAdd.AddRange(split(tabl.StartPc));
                        hexAdd.AddRange(split(tabl.EndPc));
                        hexAdd.AddRange(split(tabl.HandlerPc));
                        hexAdd.AddRange(split(tabl.CatchType));
                    }
                    hexAdd.AddRange(split((short)cde.AttributesCount));
                }
                else if (a is Exceptions || a is Synthetic || a is Deprecated)
                {
                    // Chooses the name text the Methods parser dispatches on.
                    string attrName = a is Exceptions ? "Exceptions" : a is Synthetic ? "Synthetic" : "Deprecated";
                    jConstant nameConst = constPool.LookupUtf8(attrName);
                    if (nameConst == null)
                    {
                        jConstant tmpConst = new jConstant(this);
                        tmpConst.Tag = Constants.ConstantType.Utf8;
                        tmpConst.Info.Add("String", attrName);
                        tmpConst.Info.Add("Length", attrName.Length);
                        AddConstant(tmpConst);
                        // After AddConstant, the last pool slot holds the new name.
                        nameConst = ConstantPool[ConstantPool.Length - 1];
                    }
                    a.NameIndex = (ushort)nameConst.Index;
                    hexAdd.AddRange(split((short)a.NameIndex));
                    // Synthetic and Deprecated have an empty body. Exceptions holds its count,
                    // written as given, and a 2-byte pool index a thrown class.
                    Exceptions excep = a as Exceptions;
                    if (excep == null) { hexAdd.AddRange(split(0)); continue; }
                    // The body length is 2 for the count plus 2 per index, so 3 thrown classes
                    // give 8.
                    hexAdd.AddRange(split(2 + excep.ExceptionTable.Length * 2));
                    hexAdd.AddRange(split((short)excep.NumberOfExceptions));
                    foreach (ushort thrown in excep.ExceptionTable) { hexAdd.AddRange(split((short)thrown)); }
                }
            }
            List<byte> tmphex = new List<byte>(hex);
            // The insert point is the class attribute count, right after the last method.
            tmphex.InsertRange((int)methodsByteEnd + 1, hexAdd);
            hex = tmphex.ToArray();
            // The methods cache is read before MethodCount is raised. If it was not built yet, it
            // is parsed now with the old count, stops before the inserted bytes and resets
            // methodsByteEnd to the byte before them.
            List<jMethod> tmpMethods = new List<jMethod>(this.Methods.GetMethods());
            tmpMethods.Add(addMethod);
            methods = new MethodCollection(tmpMethods.ToArray());
            // Either way, methodsByteEnd now points at the last byte of the inserted method, the
            // byte before the class attribute count.
            methodsByteEnd += hexAdd.Count;
            // Writes the raised count into the two bytes after the fields table.
            MethodCount = metCount + 1;
        }
        public DefaultAttribute[] Attributes
        {
            get
            {
                if (attributes != null) { return attributes; }
                if (constPool == null) { constPool = ConstantPool; }
                uint start = GetTickCount();
                // Class attributes start after their 2-byte count, at methodsByteEnd + 3.
                if (methodsByteEnd == 0) { methodsByteEnd = MethodsByteEnd(); }
                List<DefaultAttribute> atbr = new List<DefaultAttribute>();
                int aCount = 0;
                int attributeCount = this.AttributeCount();
                for (long o = (methodsByteEnd + 3); o < hex.Length; o++)
                {
                    if (aCount == attributeCount) { break; }
                    // Every class attribute is kept as a ConstantValue with its body as chars, and
                    // this array has no null slot 0.
                    ConstantValue attrConVal = new ConstantValue(this);
                    attrConVal.NameIndex = this.join(hex[o], hex[o + 1]);
                    attrConVal.Length = this.join(hex[o + 2], hex[o + 3], hex[o + 4], hex[o + 5]);
                    for (long aI = o + 6; aI < o + 6 + attrConVal.Length; aI++)
                    {
                        attrConVal.Info += Convert.ToChar(hex[aI]);
                    }
                    // Moves o to the attribute's last byte, and the loop's o++ steps onto the next
                    // one.
                    o += (ushort)(5 + attrConVal.Length);
                    atbr.Add(attrConVal);
                    aCount++;
                }
                attributesGrabTime = (GetTickCount() - start);
                attributes = atbr.ToArray();
                return attributes;
            }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Two hex digits per byte for the first four bytes; a class file gives "CAFEBABE".
        /// </summary>
        public String Magic() { return hex[0].ToString("X2") + hex[1].ToString("X2") + hex[2].ToString("X2") + hex[3].ToString("X2"); }
        /// <summary>
        /// The minor version sits at bytes 4-5 and the major version at bytes 6-7.
        /// </summary>
        public ushort Minor() { return this.join(hex[4], hex[5]); }
        public ushort Major() { return this.join(hex[6], hex[7]); }
        /// <summary>
        /// The pool count lives at bytes 8 and 9. The setter writes it big-endian in place without
        /// moving any bytes, and a changed value makes the cached pool be parsed again.
        /// </summary>
        public ushort ConstantPoolCount
        {
            get
            {
                return this.join(hex[8], hex[9]);
            }
            set
            {
                byte[] val = this.split((short)value);
                hex[8] = val[0];
                hex[9] = val[1];
            }
        }
        /// <summary>
        /// The class flags are the two bytes right after the pool, shown as four hex digits; bytes
        /// 00 21 give "0021".
        /// </summary>
        public String AccessFlags() { if (constantByteEnd == 0) { ConstantPool.ToString(); } return hex[constantByteEnd + 1].ToString("X2") + hex[constantByteEnd + 2].ToString("X2"); }
        public String AccessFlagsReadable()
        {
            if (constantByteEnd == 0) { ConstantPool.ToString(); }
            // For example, flags 0x0021 are 33, which gives "public super".
            return classAccessFlagsToReadable(join(hex[constantByteEnd + 1], hex[constantByteEnd + 2]).ToString());
        }
        /// <summary>
        /// This class and super class are 2-byte pool indices at pool end + 3 and + 5.
        /// </summary>
        public int ThisClass() { if (constantByteEnd == 0) { ConstantPool.ToString(); } return this.join(hex[constantByteEnd + 3], hex[constantByteEnd + 4]); }
        public int SuperClass() { if (constantByteEnd == 0) { ConstantPool.ToString(); } return this.join(hex[constantByteEnd + 5], hex[constantByteEnd + 6]); }
        public int InterfaceCount() { if (constantByteEnd == 0) { ConstantPool.ToString(); } return this.join(hex[constantByteEnd + 7], hex[constantByteEnd + 8]); }
        /// <summary>
        /// Each count is read from the two bytes after the previous section's end offset, and that
        /// offset is computed first if it is still zero.
        /// </summary>
        public int FieldCount() { if (interfacesByteEnd == 0) { interfacesByteEnd = this.InterfacesByteEnd(); } return this.join(hex[interfacesByteEnd + 1], hex[interfacesByteEnd + 2]); }
        /// <summary>
        /// The setter writes the count in place and adds or removes no method bytes; AddMethod
        /// inserts the bytes before raising it.
        /// </summary>
        public int MethodCount { get {
            if (fieldsByteEnd == 0) { fieldsByteEnd = this.FieldsByteEnd(); }
            return this.join(hex[fieldsByteEnd + 1], hex[fieldsByteEnd + 2]); }
            set {
                if (fieldsByteEnd == 0) { fieldsByteEnd = this.FieldsByteEnd(); }
                byte[] val = this.split((short)value);
                hex[fieldsByteEnd + 1] = val[0];
                hex[fieldsByteEnd + 2] = val[1];
            } }
        /// <summary>
        /// The class attribute count sits right after the methods table.
        /// </summary>
        public int AttributeCount() { if (methodsByteEnd == 0) { methodsByteEnd = this.MethodsByteEnd(); } return this.join(hex[methodsByteEnd + 1], hex[methodsByteEnd + 2]); }

        /// <summary>
        /// The bits map to keywords as the class file format gives them: 0 public, 4 final, 5
        /// super, 9 interface, 10 abstract. Keywords are prepended and the list is then reversed,
        /// so the output follows ascending bit order. For example, 513 (0x0201) gives "public
        /// interface".
        /// </summary>
        private String classAccessFlagsToReadable(String accessFlags)
        {
            String bin = this.ToBinary(long.Parse(accessFlags));
            String rtn = "";
            for (int c = 0; c < bin.Length; c++)
            {
                // c counts bits from the lowest, so the last char of bin is bit 0.
                String b = bin.Substring(bin.Length - 1 - c, 1);
                if (b == "1")
                {
                    switch (c)
                    {
                        case 0: rtn = "public " + rtn; break;
                        case 4: rtn = "final " + rtn; break;
                        case 5: rtn = "super " + rtn; break;
                        case 9: rtn = "interface " + rtn; break;
                        case 10: rtn = "abstract " + rtn; break;
                    }
                }
            }
            // With no mapped bit set, rtn is empty and the result is an empty string.
            String[] cspl = rtn.TrimEnd().Split(" ".ToCharArray());
            rtn = "";
            for (int i = cspl.Length - 1; i >= 0; i--)
            {
                rtn = rtn + cspl[i] + " ";
            }
            return (rtn.TrimEnd());
        }

        /// <summary>
        /// Builds the binary text by repeated division by 2, collecting low bits first and then
        /// reversing. For example, 5 gives "101", while 0 and negative values give an empty string.
        /// </summary>
        private String ToBinary(Int64 Decimal)
        {
            Int64 BinaryHolder;
            char[] BinaryArray;
            String BinaryResult = "";
            while (Decimal > 0)
            {
                BinaryHolder = (Decimal % 2);
                BinaryResult += BinaryHolder;
                Decimal /= 2;
            }
            BinaryArray = BinaryResult.ToCharArray();
            Array.Reverse(BinaryArray);
            BinaryResult = new string(BinaryArray);
            return BinaryResult;
        }

        /// <summary>
        /// Field bits: 0 public, 1 private, 2 protected, 3 static, 4 final, 6 volatile, 7
        /// transient. Other bits are ignored.
        /// </summary>
        private String fieldAccessFlagsToReadable(String accessFlags)
        {
            // For example, 9 is binary 1001, bits 0 and 3, which gives "public static".
            String bin = this.ToBinary(long.Parse(accessFlags));
            String rtn = "";
            for (int c = 0; c < bin.Length; c++)
            {
                String b = bin.Substring(bin.Length - 1 - c, 1);
                if (b == "1")
                {
                    switch (c)
                    {
                        case 0: rtn = "public " + rtn; break;
                        case 1: rtn = "private " + rtn; break;
                        case 2: rtn = "protected " + rtn; break;
                        case 3: rtn = "static " + rtn; break;
                        case 4: rtn = "final " + rtn; break;
                        case 6: rtn = "volatile " + rtn; break;
                        case 7: rtn = "transient " + rtn; break;
                    }
                }
            }
            // Prepending put the keywords in descending bit order, and reading the split parts
            // backwards restores ascending order.
            String[] cspl = rtn.TrimEnd().Split(" ".ToCharArray());
            rtn = "";
            for (int i = cspl.Length - 1; i >= 0; i--)
            {
                rtn = rtn + cspl[i] + " ";
            }
            return (rtn.TrimEnd());
        }

        /// <summary>
        /// Method bits: 0 public, 1 private, 2 protected, 3 static, 4 final, 5 synchronized, 8
        /// native, 10 abstract, 11 strict. Other bits are ignored.
        /// </summary>
        private String methodAccessFlagsToReadable(String accessFlags)
        {
            // For example, 0x0409 is 1033, bits 0, 3 and 10, which gives "public static abstract".
            String bin = this.ToBinary(long.Parse(accessFlags));
            String rtn = "";
            for (int c = 0; c < bin.Length; c++)
            {
                String b = bin.Substring(bin.Length - 1 - c, 1);
                if (b == "1")
                {
                    switch (c)
                    {
                        case 0: rtn = "public " + rtn; break;
                        case 1: rtn = "private " + rtn; break;
                        case 2: rtn = "protected " + rtn; break;
                        case 3: rtn = "static " + rtn; break;
                        case 4: rtn = "final " + rtn; break;
                        case 5: rtn = "synchronized " + rtn; break;
                        case 8: rtn = "native " + rtn; break;
                        case 10: rtn = "abstract " + rtn; break;
                        case 11: rtn = "strict " + rtn; break;
                    }
                }
            }
            // With no mapped bit set, the split yields one empty part and the trimmed result is
            // empty.
            String[] cspl = rtn.TrimEnd().Split(" ".ToCharArray());
            rtn = "";
            for (int i = cspl.Length - 1; i >= 0; i--)
            {
                rtn = rtn + cspl[i] + " ";
            }
            return (rtn.TrimEnd());
        }
    }
}
