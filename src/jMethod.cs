using RABE.Attributes;

namespace RABE
{
    /// <summary>
    /// One method of a class, as the methods table holds it. To add a method, set name and
    /// descriptor, the flags and its attributes, and hand it to jClass.AddMethod.
    /// </summary>
    public class jMethod
    {
        public jClass javClass;

        /// <summary>
        /// The index of this method in the class it is embedded in.
        /// </summary>
        public int Index;
        public ushort AccessFlagsShort;
        public string AccessFlags;
        public string AccessFlagsReadable;
        public int NameIndex;
        public int DescriptorIndex;
        public ushort AttributesCount;
        public DefaultAttribute[] Attributes;

        public string name;
        public string descriptor;

        public jMethod(jClass _javClass)
        {
            javClass = _javClass;
        }

        /// <summary>
        /// The name of this method, resolved once and then cached, like jField.Name.
        /// </summary>
        public string Name
        {
            get
            {
                if (name == null)
                    name = javClass.ConstantPool[NameIndex].Info["String"].ToString();
                return name;
            }
        }

        /// <summary>
        /// The method's Code attribute, or null for an abstract or native method.
        /// </summary>
        public Code getCode()
        {
            foreach (DefaultAttribute attribute in Attributes)
                if (attribute is Code)
                    return (Code)attribute;
            return null;
        }
    }
}
