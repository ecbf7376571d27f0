/*
 * Checks that edits to a parsed class survive being written and read back: constants appended with
 * AddConstant, and methods assembled from text listings with AddMethod. Two helpers build the
 * inputs, a jConstant from key and value pairs and a public static method whose one attribute is a
 * Code holding a listing. Each test reparses the result, either from cls.hex or from a jar saved
 * to a temporary path. It then checks that the field, method and attribute tables after the grown
 * pool still read correctly.
 */
using System.Linq;
using RABE;
using RABE.Attributes;
using Xunit;

namespace Security.Tests
{
    public class EditTests
    {
        /// <summary>
        /// info alternates keys and values and must hold an even count; for example ("HighBytes",
        /// 1, "LowBytes", 2) gives Info two entries.
        /// </summary>
        public static jConstant Constant(jClass cls, Constants.ConstantType tag, params object[] info)
        {
            jConstant constant = new jConstant(cls);
            constant.Tag = tag;
            for (int i = 0; i < info.Length; i += 2)
                constant.Info.Add(info[i], info[i + 1]);
            return constant;
        }

        /// <summary>
        /// Name and descriptor are set as strings, not pool indexes, and 0x0009 is public (0x0001)
        /// plus static (0x0008); only MaxStack, MaxLocals and the listing are given, the listing
        /// being the text AddMethod assembles.
        /// </summary>
        public static jMethod Method(jClass cls, string name, string descriptor, ushort maxStack, ushort maxLocals, string codeStr)
        {
            Code code = new Code(cls);
            code.MaxStack = maxStack;
            code.MaxLocals = maxLocals;
            code.CodeStr = codeStr;
            jMethod method = new jMethod(cls);
            method.name = name;
            method.descriptor = descriptor;
            method.AccessFlagsShort = 0x0009;
            method.AttributesCount = 1;
            method.Attributes = new DefaultAttribute[] { code };
            return method;
        }

        [Fact]
        public void AddsConstants()
        {
            jClass cls = new jJar(ReadTests.Data("demo.jar")).LookupClass("demo/Counter");
            int count = cls.ConstantPoolCount;
            // The 3 fields, 8 methods and 1 class attribute are rechecked after the additions, so
            // a pool that grew without moving the later tables would fail here.
            Assert.Equal(new[] { 3, 8, 1 }, new[] { cls.FieldCount(), cls.MethodCount, cls.AttributeCount() });

            cls.AddConstant(Constant(cls, Constants.ConstantType.Utf8, "String", "added text", "Length", 10));
            // The Utf8 just added lands at index count, so this String points at it and itself
            // lands at count + 1.
            cls.AddConstant(Constant(cls, Constants.ConstantType.String, "StringIndex", (short)count));
            // A Long fills two slots, count + 2 and count + 3, so four constants grow the pool by
            // five and the NameAndType lands at count + 4.
            cls.AddConstant(Constant(cls, Constants.ConstantType.Long, "HighBytes", 1, "LowBytes", 2));
            // Entry 22 lends its name and descriptor indexes, so the new NameAndType must print as
            // "increment ()V".
            jConstant increment = cls.ConstantPool[22];
            cls.AddConstant(Constant(cls, Constants.ConstantType.NameAndType,
                "NameIndex", increment.Info["NameIndex"], "DescriptorIndex", increment.Info["DescriptorIndex"]));
            Assert.Equal(count + 5, cls.ConstantPoolCount);
            Assert.Equal(new[] { 3, 8, 1 }, new[] { cls.FieldCount(), cls.MethodCount, cls.AttributeCount() });

            // The additions are checked in the bytes themselves by parsing cls.hex as a new class.
            jClass reparsed = new jClass(null, cls.hex);
            Assert.Equal(count + 5, reparsed.ConstantPool.Length);
            Assert.Equal(count + 1, reparsed.ConstantPool.LookupString("added text").Index);
            Assert.Equal(Constants.ConstantType.Long, reparsed.ConstantPool[count + 2].Tag);
            Assert.Same(reparsed.ConstantPool[count + 2], reparsed.ConstantPool[count + 3]);
            Assert.Equal("increment ()V", reparsed.ConstantPool[count + 4].ToString());
            // Fields and the class attribute still read correctly, so everything after the pool
            // was shifted by the added bytes.
            Assert.Equal("private value I", reparsed.Fields[2].ToString());
            Assert.Equal("SourceFile", reparsed.ConstantPool[reparsed.Attributes.Single().NameIndex].ToString());
        }

        [Fact]
        public void AddsMethodsFromListings()
        {
            jJar jar = new jJar(ReadTests.Data("demo.jar"));
            jClass cls = jar.LookupClass("demo/Counter");
            // Slot 0 of the method table is null and is skipped; these listings must come back
            // unchanged after saving.
            string[] before = cls.Methods.GetMethods().Skip(1).Select(m => m.getCode().CodeStr).ToArray();
            // ldc 36 loads pool entry 36, which ReadsTheConstantPool finds to be the String "no
            // path".
            string label = "ldc 36\nareturn";
            // Pcs run iconst_0 0, istore_0 1, iinc 2 (three bytes), iload_0 5, bipush 6, if_icmplt
            // 8, so -6 branches back to the iinc; sipush -300 checks a negative Short operand.
            string loop = "iconst_0\nistore_0\niinc 0 1\niload_0\nbipush 10\nif_icmplt -6\nsipush -300\niload_0\niadd\nireturn";
            cls.AddMethod(Method(cls, "label", "()Ljava/lang/String;", 1, 0, label));
            cls.AddMethod(Method(cls, "loop", "()I", 2, 1, loop));
            jMethod fails = Method(cls, "fails", "()V", 0, 0, "return");
            Exceptions throws = new Exceptions(cls);
            throws.NumberOfExceptions = 1;
            // Reusing save's table reuses its pool index for java/io/IOException, so no new
            // constant is needed.
            throws.ExceptionTable = cls.Methods.LookupMethod("save").Attributes.OfType<Exceptions>().Single().ExceptionTable;
            // The attributes go in the order Code, Exceptions, Deprecated, and AttributesCount
            // must be set to match.
            fails.Attributes = new DefaultAttribute[] { fails.Attributes[0], throws, new Deprecated(cls) };
            fails.AttributesCount = 3;
            cls.AddMethod(fails);

            string saved = ReadTests.Temp("edited.jar");
            jar.SaveAs(saved);
            jClass reopened = new jJar(saved).LookupClass("demo/Counter");
            // The new methods follow the eight original ones, in the order they were added.
            Assert.Equal(new[] { "<init>", "increment", "area", "run", "total", "parse", "save", "describe", "label", "loop", "fails" },
                reopened.Methods.GetMethods().Skip(1).Select(m => m.Name));
            // The listings read back identical, so the assembled bytes reproduce the signed -6 and
            // -300.
            Assert.Equal(before.Concat(new[] { label, loop, "return" }), reopened.Methods.GetMethods().Skip(1).Select(m => m.getCode().CodeStr));
            DefaultAttribute[] written = reopened.Methods.LookupMethod("fails").Attributes;
            // The attribute array is numbered from 1, which is why the Exceptions is at
            // written[2].
            Assert.Equal(new[] { typeof(Code), typeof(Exceptions), typeof(Deprecated) }, written.Skip(1).Select(a => a.GetType()));
            Assert.Equal("java/io/IOException", reopened.ConstantPool[((Exceptions)written[2]).ExceptionTable.Single()].ToString());
            Code added = reopened.Methods.LookupMethod("loop").getCode();
            Assert.Equal(new[] { 2, 1 }, new int[] { added.MaxStack, added.MaxLocals });
            // The descriptor string was put into the pool and DescriptorIndex points to it.
            Assert.Equal("()I", reopened.ConstantPool[reopened.Methods.LookupMethod("loop").DescriptorIndex].ToString());
            Assert.Equal("SourceFile", reopened.ConstantPool[reopened.Attributes.Single().NameIndex].ToString());
        }
    }
}
