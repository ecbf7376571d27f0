/*
 * Represents one constant-pool entry of a class file as a tag plus a hashtable of raw fields, and
 * turns the links between entries into readable text. ToString and the Name, Descriptor and
 * ClassName properties follow the numeric indexes in Info through the owning class's ConstantPool
 * until they reach an entry holding a "String" value. FindUses walks method code and collects
 * instructions whose first constant-pool parameter points at this entry. It searches the owning
 * class alone or, for member references, every class of the jar. Info must already hold the keys
 * that the current Tag reads.
 */
using System.Collections;
using System.Collections.Generic;
using RABE.Collections;

namespace RABE
{
    public class jConstant
    {
        /// <summary>
        /// Class whose ConstantPool resolves every index stored in Info; only the constructor sets
        /// it.
        /// </summary>
        public jClass javClass;
        /// <summary>
        /// Which keys are present depends on Tag. Values are read back through ToString and then
        /// parsed, so each stored index must print as an unsigned number.
        /// </summary>
        public Hashtable Info = new Hashtable();
        /// <summary>
        /// Index is the number that instructions carry as their first parameter when they point at
        /// this entry, so FindUses compares against it.
        /// </summary>
        public long Index, hexStart;
        public Constants.ConstantType Tag;
        public jConstant(jClass _javClass) { javClass = _javClass; }

        public override string ToString()
        {
            // A key that is missing from Info makes the Hashtable return null, so the ToString
            // call on it throws instead of yielding empty text.
            switch (Tag)
            {
                case Constants.ConstantType.Class:
                    return javClass.ConstantPool[uint.Parse(Info["NameIndex"].ToString())].Info["String"].ToString();
                case Constants.ConstantType.NameAndType:
                    return
                        javClass.ConstantPool[uint.Parse(Info["NameIndex"].ToString())].Info["String"].ToString() +
                        " " +
                        javClass.ConstantPool[uint.Parse(Info["DescriptorIndex"].ToString())].Info["String"].ToString();
                // Resolves two levels deep, through the Class entry to its name and through the
                // NameAndType entry to its name and descriptor. For example, with class
                // "java/lang/String", name "length" and descriptor "()I", the result is
                // "java/lang/String/length ()I".
                case Constants.ConstantType.Methodref:
                    return
                        javClass.ConstantPool[uint.Parse(javClass.ConstantPool[uint.Parse(Info["ClassIndex"].ToString())].Info["NameIndex"].ToString())].Info["String"].ToString() +
                        "/" +
                        javClass.ConstantPool[uint.Parse(javClass.ConstantPool[uint.Parse(Info["NameAndTypeIndex"].ToString())].Info["NameIndex"].ToString())].Info["String"].ToString() +
                        " " +
                        javClass.ConstantPool[uint.Parse(javClass.ConstantPool[uint.Parse(Info["NameAndTypeIndex"].ToString())].Info["DescriptorIndex"].ToString())].Info["String"].ToString();
                case Constants.ConstantType.Fieldref:
                    return
                        javClass.ConstantPool[uint.Parse(javClass.ConstantPool[uint.Parse(Info["ClassIndex"].ToString())].Info["NameIndex"].ToString())].Info["String"].ToString() +
                        "/" +
                        javClass.ConstantPool[uint.Parse(javClass.ConstantPool[uint.Parse(Info["NameAndTypeIndex"].ToString())].Info["NameIndex"].ToString())].Info["String"].ToString() +
                        " " +
                        javClass.ConstantPool[uint.Parse(javClass.ConstantPool[uint.Parse(Info["NameAndTypeIndex"].ToString())].Info["DescriptorIndex"].ToString())].Info["String"].ToString();
                case Constants.ConstantType.InterfaceMethodref:
                    return
                        javClass.ConstantPool[uint.Parse(javClass.ConstantPool[uint.Parse(Info["ClassIndex"].ToString())].Info["NameIndex"].ToString())].Info["String"].ToString() +
                        "/" +
                        javClass.ConstantPool[uint.Parse(javClass.ConstantPool[uint.Parse(Info["NameAndTypeIndex"].ToString())].Info["NameIndex"].ToString())].Info["String"].ToString() +
                        " " +
                        javClass.ConstantPool[uint.Parse(javClass.ConstantPool[uint.Parse(Info["NameAndTypeIndex"].ToString())].Info["DescriptorIndex"].ToString())].Info["String"].ToString();
                // The string text lives in a separate Utf8 entry, so StringIndex is followed once
                // to reach it.
                case Constants.ConstantType.String:
                    return javClass.ConstantPool[ulong.Parse(Info["StringIndex"].ToString())].Info["String"].ToString();
                case Constants.ConstantType.Utf8:
                    return Info["String"].ToString();
                // Integer and Float return whatever object was stored under Bytes, printed as is.
                case Constants.ConstantType.Integer:
                    return Info["Bytes"].ToString();
                case Constants.ConstantType.Float:
                    return Info["Bytes"].ToString();
            }

            // Any tag not listed above yields an empty string.
            return "";
        }

        /// <summary>
        /// Find all uses of this constant
        /// </summary>
        /// <param name="allJar">Search all classes of the jar</param>
        public InstructionCollection FindUses(bool allJar = false)
        {
            List<jInstruction> uses = new List<jInstruction>();
            // For any tag other than a member reference or a String, the method returns an empty
            // collection.
            if (Tag == Constants.ConstantType.Methodref || Tag == Constants.ConstantType.Fieldref ||
                Tag == Constants.ConstantType.InterfaceMethodref)
            {
                if (allJar)
                {
                    // If the class has no jar, nothing is searched and the result stays empty.
                    if (javClass.jar != null)
                        foreach (jClass jvclass in javClass.jar.classes)
                        {
                            jConstant constantSame = null;
                            // Pool indexes differ from class to class, so the same member is
                            // matched by its resolved text rather than by Index. The text does not
                            // include the tag, so a Fieldref and a Methodref with identical text
                            // would count as the same.
                            foreach (jConstant ct in jvclass.ConstantPool)
                            {
                                if (ct.Tag == Constants.ConstantType.Methodref ||
                                    ct.Tag == Constants.ConstantType.Fieldref ||
                                    ct.Tag == Constants.ConstantType.InterfaceMethodref)
                                {
                                    if (ct.ToString() == ToString())
                                    {
                                        constantSame = ct;
                                        // Only the first matching entry in each class is used.
                                        break;
                                    }
                                }
                            }

                            if (constantSame != null)
                            {
                                foreach (jMethod method in jvclass.Methods)
                                {
                                    // Methods with no code are skipped.
                                    if (method.getCode() != null)
                                        foreach (jInstruction instruction in method.getCode().Instructions)
                                        {
                                            // Each class's instructions are compared with that
                                            // class's own matching Index, not with this entry's
                                            // Index.
                                            if (instruction.ParamsType == Constants.EntryTypes.ConstantPool &&
                                                instruction.Params[0] == constantSame.Index)
                                                uses.Add(instruction);
                                        }
                                }
                            }
                        }
                }
                else
                {
                    // Without allJar, only the owning class is searched, by this entry's own
                    // Index.
                    foreach (jMethod method in javClass.Methods)
                    {
                        if (method.getCode() != null)
                            foreach (jInstruction instruction in method.getCode().Instructions)
                            {
                                if (instruction.ParamsType == Constants.EntryTypes.ConstantPool &&
                                    instruction.Params[0] == Index)
                                    uses.Add(instruction);
                            }
                    }
                }
            }
            else if (Tag == Constants.ConstantType.String)
            {
                // String constants are always searched in the owning class only, whatever allJar
                // says.
                foreach (jMethod method in javClass.Methods)
                {
                    if (method.getCode() != null)
                        foreach (jInstruction instruction in method.getCode().Instructions)
                        {
                            if (instruction.ParamsType == Constants.EntryTypes.ConstantPool &&
                                instruction.Params[0] == Index)
                                uses.Add(instruction);
                        }
                }
            }

            return new InstructionCollection(uses.ToArray());
        }
        /// <summary>
        /// Name, Descriptor and ClassName return null when the entry lacks the needed key, which
        /// happens for any tag other than a member reference.
        /// </summary>
        public string Name { get { return Info.Contains("NameAndTypeIndex") ? javClass.ConstantPool[uint.Parse(javClass.ConstantPool[uint.Parse(Info["NameAndTypeIndex"].ToString())].Info["NameIndex"].ToString())].Info["String"].ToString() : null; } }
        public string Descriptor { get { return Info.Contains("NameAndTypeIndex") ? javClass.ConstantPool[uint.Parse(javClass.ConstantPool[uint.Parse(Info["NameAndTypeIndex"].ToString())].Info["DescriptorIndex"].ToString())].Info["String"].ToString() : null; } }
        public string ClassName { get { return Info.Contains("ClassIndex") ? javClass.ConstantPool[uint.Parse(javClass.ConstantPool[uint.Parse(Info["ClassIndex"].ToString())].Info["NameIndex"].ToString())].Info["String"].ToString() : null; } }
        /// <summary>
        /// NameIndex and DescriptorIndex return pool positions of the Utf8 entries rather than
        /// their text, and return -1 when the entry has no NameAndTypeIndex.
        /// </summary>
        public int NameIndex { get { return Info.Contains("NameAndTypeIndex") ? int.Parse(javClass.ConstantPool[uint.Parse(Info["NameAndTypeIndex"].ToString())].Info["NameIndex"].ToString()) : -1; } }
        public int DescriptorIndex { get { return Info.Contains("NameAndTypeIndex") ? int.Parse(javClass.ConstantPool[uint.Parse(Info["NameAndTypeIndex"].ToString())].Info["DescriptorIndex"].ToString()) : -1; } }
    }
}
