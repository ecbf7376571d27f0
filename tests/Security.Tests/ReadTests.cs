/*
 * Tests the reading side of the library: opening a jar, loading and saving one class file, and the
 * header, constant pool, fields and methods. It also covers class attributes found past a large
 * Code, saving a jar with its comment, and finding the instructions that use a pool entry.
 * Fixtures come from the data folder beside the test binaries through Data, and written files go
 * through Temp. Most tests read demo/Counter from demo.jar, and several rely on its fixed pool
 * indexes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using RABE;
using RABE.Attributes;
using Xunit;

namespace Security.Tests
{
    public class ReadTests
    {
        public static string Data(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, "data", name);
        }

        /// <summary>
        /// A new directory named with a GUID on each call, so tests writing the same file name
        /// never share a path.
        /// </summary>
        public static string Temp(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "rabe-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        private static jClass Counter()
        {
            return new jJar(Data("demo.jar")).LookupClass("demo/Counter");
        }

        [Fact]
        public void OpensAJar()
        {
            jJar jar = new jJar(Data("demo.jar"));
            // Sorted because only the set of classes is asserted, not their order in the jar;
            // other entries land in files with their bytes.
            Assert.Equal(new[] { "demo/Counter", "demo/Main", "demo/Shape" }, jar.classes.Select(c => c.Name).OrderBy(n => n));
            Assert.Contains(jar.files, f => f.name == "demo/readme.txt" && Encoding.ASCII.GetString(f.hex) == "Counts up.\n");
            Assert.Contains(jar.files, f => f.name == "META-INF/MANIFEST.MF");
            // LookupClass returns the very object held in classes and needs the full internal
            // name, so "Main" alone finds nothing.
            Assert.Same(jar.classes.Single(c => c.Name == "demo/Main"), jar.LookupClass("demo/Main"));
            Assert.Null(jar.LookupClass("Main"));
        }

        [Fact]
        public void LoadsAndSavesAClassFile()
        {
            string copy = Temp("Counter.class");
            File.Copy(Data("demo/Counter.class"), copy);
            jClass cls = new jClass(null, copy);
            Assert.Equal("demo/Counter", cls.ConstantPool[cls.ThisClass()].ToString());

            // Bytes 4 and 5 of a class file are minor_version, high byte first, so setting byte 5
            // to 3 makes the minor version 3.
            cls.hex[5] = 3;
            cls.Save();
            Assert.Equal(3, new jClass(null, copy).Minor());

            string other = Temp("Other.class");
            // Save with a path also becomes the target of later plain Saves, so the next Save
            // writes 4 to other and leaves copy at 3.
            cls.Save(other);
            Assert.Equal(File.ReadAllBytes(copy), File.ReadAllBytes(other));
            cls.hex[5] = 4;
            cls.Save();
            Assert.Equal(4, new jClass(null, other).Minor());
            Assert.Equal(3, new jClass(null, copy).Minor());

            // A second Load parses the new file from the start.
            Assert.Equal(3, cls.Fields.Length - 1);
            // Fields and Methods count their null slot 0, so 3 fields and 8 methods give lengths 4
            // and 9.
            Assert.Equal(8, cls.Methods.Length - 1);
            cls.Load(Data("demo/Main.class"));
            Assert.Equal("demo/Main", cls.ConstantPool[cls.ThisClass()].ToString());
            Assert.Empty(cls.Fields.Cast<jField>());
            Assert.Equal(new[] { "<init>", "main" }, cls.Methods.GetMethods().Skip(1).Select(m => m.Name));

            // A class built from bytes has no file behind it, so Save with no path throws.
            Assert.Throws<FileNotFoundException>(() => new jClass(null, File.ReadAllBytes(copy)).Save());
        }

        [Fact]
        public void ReadsTheHeader()
        {
            jClass cls = Counter();
            Assert.Equal("CAFEBABE", cls.Magic());
            Assert.Equal(52, cls.Major());
            Assert.Equal("demo/Counter", cls.ConstantPool[cls.ThisClass()].ToString());
            Assert.Equal("java/lang/Object", cls.ConstantPool[cls.SuperClass()].ToString());
            // Interfaces is numbered from 1, and each entry is a pool index held as a string.
            Assert.Equal(new[] { "demo/Shape", "java/lang/Runnable" },
                cls.Interfaces.Skip(1).Select(i => cls.ConstantPool[int.Parse(i)].ToString()));
        }

        [Fact]
        public void ReadsTheConstantPool()
        {
            jClass cls = Counter();
            // ConstantPool.Length equals the file's count, which includes the unused slot 0.
            Assert.Equal(cls.ConstantPoolCount, cls.ConstantPool.Length);
            jConstant increment = cls.ConstantPool[21];
            Assert.Equal(Constants.ConstantType.Methodref, increment.Tag);
            Assert.Equal("demo/Counter/increment ()V", increment.ToString());

            Assert.Equal(17, cls.ConstantPool.LookupUtf8("value").Index);
            // "value" exists as a Utf8 at 17, but no String constant points to it, so LookupString
            // gives null; for "no path" it gives the String entry's index, not the Utf8's.
            Assert.Null(cls.ConstantPool.LookupUtf8("absent"));
            Assert.Null(cls.ConstantPool.LookupString("value"));
            Assert.Equal(36, cls.ConstantPool.LookupString("no path").Index);

            // The Long at 24 fills slots 24 and 25; the Methodref after it stands at 26.
            Assert.Equal(Constants.ConstantType.Long, cls.ConstantPool[24].Tag);
            Assert.Same(cls.ConstantPool[24], cls.ConstantPool[25]);
            Assert.Equal("java/lang/Integer/parseInt (Ljava/lang/String;)I", cls.ConstantPool[26].ToString());

            // A lambda brings InvokeDynamic, MethodHandle and MethodType entries into the pool.
            jClass pick = new jClass(null, Data("code/Pick.class"));
            Assert.Equal(Constants.ConstantType.InvokeDynamic, pick.ConstantPool[7].Tag);
            Assert.Equal("getAsInt", pick.ConstantPool[7].Name);
            Assert.Equal(Constants.ConstantType.MethodHandle, pick.ConstantPool[33].Tag);
            Assert.Equal("code/Pick/lambda$later$0 (I)I", pick.ConstantPool[34].ToString());
            // The class attributes come back in the order they appear in the file.
            Assert.Equal(new[] { "SourceFile", "BootstrapMethods", "InnerClasses" },
                pick.Attributes.Select(a => pick.ConstantPool[a.NameIndex].ToString()));
        }

        [Fact]
        public void ReadsFields()
        {
            jClass cls = Counter();
            Assert.Equal(4, cls.Fields.Length);
            jField value = cls.Fields[2];
            Assert.Equal("value", value.Name);
            Assert.Equal("I", value.Descriptor);
            Assert.Equal("private value I", value.ToString());
            Assert.Equal(new[] { "BIG", "value", "radius" }, cls.Fields.Cast<jField>().Select(f => f.Name));
        }

        [Fact]
        public void ReadsMethods()
        {
            jClass cls = Counter();
            Assert.Equal("aload_0\ndup\ngetfield 15\niconst_1\niadd\nputfield 15\nreturn",
                cls.Methods.LookupMethod("increment").getCode().CodeStr);
            Assert.Null(cls.Methods.LookupMethod("absent"));

            Code parse = cls.Methods.LookupMethod("parse").getCode();
            Assert.Equal(1, parse.ExceptionTableLength);
            // The Code's exception table is numbered from 1 even with one entry; this handler
            // covers pcs 0 to 4, with 4 excluded, and jumps to 5.
            jExceptionTable handler = parse.ExceptionTable[1];
            Assert.Equal(new short[] { 0, 4, 5 }, new[] { handler.StartPc, handler.EndPc, handler.HandlerPc });
            Assert.Equal("java/lang/NumberFormatException", cls.ConstantPool[handler.CatchType].ToString());

            Exceptions throws = cls.Methods.LookupMethod("save").Attributes.OfType<Exceptions>().Single();
            Assert.Equal(1, throws.NumberOfExceptions);
            // The Exceptions attribute's table starts at 0, unlike the Code's exception table.
            Assert.Equal("java/io/IOException", cls.ConstantPool[throws.ExceptionTable[0]].ToString());

            // An interface's abstract method carries no Code attribute.
            Assert.Null(new jJar(Data("demo.jar")).LookupClass("demo/Shape").Methods.LookupMethod("area").getCode());

            // The switches' padding and tables are passed over, and the code after them is read.
            jClass pick = new jClass(null, Data("code/Pick.class"));
            // tableswitch prints bare because its table is not part of the listing; the
            // instructions that follow show the reader resumed at the right pc.
            Assert.Equal("iload_0\ntableswitch\nbipush 10\nireturn\nbipush 20\nireturn\nbipush 30\nireturn\niload_0\nbipush 7\niadd\nireturn",
                pick.Methods.LookupMethod("dense").getCode().CodeStr);
            Assert.Equal("iload_0\niconst_2\nimul\nlookupswitch\nbipush 10\nireturn\nbipush 20\nireturn\niload_0\nbipush 7\nisub\nireturn",
                pick.Methods.LookupMethod("sparse").getCode().CodeStr);
        }

        [Fact]
        public void ReadsClassAttributes()
        {
            jClass cls = Counter();
            ConstantValue source = (ConstantValue)cls.Attributes.Single();
            Assert.Equal("SourceFile", cls.ConstantPool[source.NameIndex].ToString());
            Assert.Equal(2u, source.Length);
            // Info holds the body's bytes as chars, and the two-byte pool index is read high byte
            // first: Info[0] * 256 + Info[1].
            Assert.Equal("Counter.java", cls.ConstantPool[source.Info[0] * 256 + source.Info[1]].ToString());

            // The static initializer's Code attribute is longer than 32 KB. The walk to the class
            // attributes is taken alone, then as the method parse leaves it.
            Assert.Equal(1, new jClass(null, Data("code/Big.class")).AttributeCount());
            jClass big = new jClass(null, Data("code/Big.class"));
            Assert.Equal(new[] { "<init>", "<clinit>" }, big.Methods.GetMethods().Skip(1).Select(m => m.Name));
            // The listing reaches the final return, so the whole Code of more than 32 KB was read.
            Assert.EndsWith("sipush 5999\niastore\nputstatic 7\nreturn", big.Methods.LookupMethod("<clinit>").getCode().CodeStr);
            Assert.Equal("SourceFile", big.ConstantPool[big.Attributes.Single().NameIndex].ToString());
        }

        [Fact]
        public void SaveAsKeepsTheCommentAndTheClasses()
        {
            string copy = Temp("copy.jar");
            // The saved copy is read back with DotNetZip to compare the archive comment with the
            // original.
            new jJar(Data("demo.jar")).SaveAs(copy);
            using (Ionic.Zip.ZipFile original = Ionic.Zip.ZipFile.Read(Data("demo.jar")))
            using (Ionic.Zip.ZipFile saved = Ionic.Zip.ZipFile.Read(copy))
            {
                Assert.StartsWith("demo archive", original.Comment);
                Assert.Equal(original.Comment, saved.Comment);
            }
            jJar reopened = new jJar(copy);
            Assert.Equal(3, reopened.classes.Count);
            // A class that was not edited is written out byte for byte.
            Assert.Equal(File.ReadAllBytes(Data("demo/Counter.class")), reopened.LookupClass("demo/Counter").hex);
        }

        [Fact]
        public void FindsUsesOfAMethodref()
        {
            jClass cls = Counter();
            jConstant increment = cls.ConstantPool[21];
            // Without an argument only the class's own methods are searched, where run holds the
            // one invokevirtual.
            jInstruction use = increment.FindUses().GetInstructions().Single();
            Assert.Equal("run", use.Method.Name);
            Assert.Equal("invokevirtual 21", use.ToString());

            // With true the other classes of the jar are searched as well, which adds the two
            // calls in main.
            jInstruction[] all = increment.FindUses(true).GetInstructions();
            Assert.Equal(new[] { "main", "main", "run" }, all.Select(i => i.Method.Name).OrderBy(n => n));
            // Each use's operand is resolved in its own class's pool and compared as text, because
            // the same Methodref can have a different index in each class.
            Assert.Equal(all.Length, all.Count(i => i.Method.javClass.ConstantPool[(int)i.Params[0]].ToString() == increment.ToString()));
        }

        [Fact]
        public void FindsUsesOfAField()
        {
            jClass cls = Counter();
            jField radius = cls.Fields[3];
            // Ordinal order puts "<init>" first, since '<' sorts before lower case letters; true
            // adds the use in main from another class.
            Assert.Equal(new[] { "<init>", "area", "area" }, radius.FindUses(false).Cast<jInstruction>().Select(i => i.Method.Name).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(new[] { "<init>", "area", "area", "main" }, radius.FindUses(true).Cast<jInstruction>().Select(i => i.Method.Name).OrderBy(n => n, StringComparer.Ordinal));
        }
    }
}
