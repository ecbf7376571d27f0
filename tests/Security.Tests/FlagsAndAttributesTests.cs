/*
 * Checks that access flags become words for classes, fields and methods. It also checks how
 * methods are read when their attributes include kinds without their own class. Both tests use the
 * Base.class fixture, loaded through the Base helper.
 */
using System.Linq;
using RABE;
using RABE.Attributes;
using Xunit;

namespace Security.Tests
{
    public class FlagsAndAttributesTests
    {
        private static jClass Base()
        {
            return new jClass(null, ReadTests.Data("flags/Base.class"));
        }

        [Fact]
        public void ReadsAccessFlags()
        {
            // Words come in ascending bit order: public 0x0001, final 0x0010, super 0x0020,
            // interface 0x0200, abstract 0x0400.
            Assert.Equal("public final super", new jClass(null, ReadTests.Data("flags/Sealed.class")).AccessFlagsReadable());
            Assert.Equal("public interface abstract", new jJar(ReadTests.Data("demo.jar")).LookupClass("demo/Shape").AccessFlagsReadable());

            jClass cls = Base();
            Assert.Equal("public super abstract", cls.AccessFlagsReadable());
            Assert.Equal(new[] { "protected volatile ticks I", "private transient cache Ljava/lang/String;" },
                cls.Fields.Cast<jField>().Select(f => f.ToString()));
            // There are six methods past slot 0; the abstract and native ones are draw and
            // address, as the next test shows.
            Assert.Equal(new[] { "public", "public abstract", "public native", "public synchronized", "public static", "public" },
                cls.Methods.GetMethods().Skip(1).Select(m => m.AccessFlagsReadable));
        }

        [Fact]
        public void SkipsUnknownMethodAttributes()
        {
            jClass cls = Base();
            Assert.Equal(new[] { "<init>", "draw", "address", "tick", "max", "old" },
                cls.Methods.GetMethods().Skip(1).Select(m => m.Name));
            // Abstract and native methods carry no Code attribute, so getCode returns null.
            Assert.Null(cls.Methods.LookupMethod("draw").getCode());
            Assert.Null(cls.Methods.LookupMethod("address").getCode());
            Assert.StartsWith("aload_0\niconst_0\ninvokeinterface ", cls.Methods.LookupMethod("max").getCode().CodeStr);
            // Past slot 0 only the Code remains, so nothing else read for max is kept as an
            // attribute.
            Assert.Equal(new[] { typeof(Code) }, cls.Methods.LookupMethod("max").Attributes.Skip(1).Select(a => a.GetType()));

            jMethod old = cls.Methods.LookupMethod("old");
            Assert.Equal("iconst_1\nireturn", old.getCode().CodeStr);
            Assert.Equal(new[] { typeof(Code), typeof(Deprecated) }, old.Attributes.Skip(1).Select(a => a.GetType()));
            // The class attribute still reads as SourceFile, so skipping method attributes left
            // the reader at the right offset.
            Assert.Equal("SourceFile", cls.ConstantPool[cls.Attributes.Single().NameIndex].ToString());
        }
    }
}
