using System;
using System.Collections.Generic;
using System.Linq;

namespace RABE
{
    /// <summary>
    /// A simple wrapper for the jField structure, for so that the informtion inside it
    /// is free and easy to manipulate.
    /// </summary>
    public class jField
    {
        public jClass javClass;

        public string AccessFlags;
        public int NameIndex;
        public int DescriptorIndex;
        public int AttributesCount;
        public Attributes.DefaultAttribute[] Attributes;

        public string AccessFlagsReadable;

        private string name;
        private string descriptor;

        /// <summary>
        /// Gets every instruction that refers to this field.
        /// </summary>
        /// <param name="allJar">Whether ALL the classes in the jar should be scanned, or if
        /// just the one containing the field should.</param>
        /// <returns>An InstructionCollection with every instruction that uses this thing.</returns>
        public Collections.InstructionCollection FindUses(bool allJar)
        {
            if (allJar)
            {
                List<jInstruction> uses = new List<jInstruction>();
                // Matches every Fieldref whose owner, name and descriptor equal this field's, so
                // references from other classes count as well.
                foreach (jClass clas in javClass.jar.classes)
                {
                    foreach (jConstant cn in clas.ConstantPool)
                    {
                        // The class name is compared too, so a same-named field in another class
                        // is excluded.
                        if (cn.Tag == Constants.ConstantType.Fieldref
                            && cn.ClassName == javClass.Name
                            && cn.Name == Name
                            && cn.Descriptor == Descriptor)
                            uses.AddRange(cn.FindUses(false).GetInstructions());
                    }
                }
                return new Collections.InstructionCollection(uses.ToArray());
            }
            else
            {
                // Only this class's own pool is searched, and only the first matching Fieldref is
                // used.
                foreach (jConstant cn in javClass.ConstantPool)
                {
                    if (cn.Tag == Constants.ConstantType.Fieldref
                        && cn.ClassName == javClass.Name
                        && cn.Name == Name
                        && cn.Descriptor == Descriptor)
                    {
                        return cn.FindUses(false);
                    }
                }
                // Empty rather than null when no constant refers to the field.
                return new Collections.InstructionCollection(new jInstruction[] { });
            }
        }

        /// <summary>
        /// The name of this field.
        /// </summary>
        public string Name
        {
            get
            {
                // Resolved once and then cached; a later change to NameIndex is not reflected.
                if (name == null)
                    name = javClass.ConstantPool[NameIndex].Info["String"].ToString();
                return name;
            }
        }

        /// <summary>
        /// This field's descriptor.
        /// </summary>
        public string Descriptor
        {
            get
            {
                // Cached on first read like Name, so a later change to DescriptorIndex is not
                // picked up.
                if (descriptor == null)
                    descriptor = javClass.ConstantPool[DescriptorIndex].Info["String"].ToString();
                return descriptor;
            }
        }

        /// <summary>
        /// The index of this field in the class it is embedded in.
        /// </summary>
        public int Index;

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="_javClass">The class containing this field.</param>
        public jField(jClass _javClass)
        {
            javClass = _javClass;
        }

        /// <summary>
        /// Converts this field to a string, as defined in the class file.
        /// </summary>
        /// <returns>Example: "private value I"</returns>
        public override string ToString()
        {
            // Reads the pool directly instead of using the cached Name and Descriptor, so it
            // follows index changes; an empty flag string leaves no leading space.
            return (AccessFlagsReadable != "" ? AccessFlagsReadable + " " : "")
                + javClass.ConstantPool[NameIndex].Info["String"].ToString() + " "
                + javClass.ConstantPool[DescriptorIndex].Info["String"].ToString();
        }
    }
}
