using System.Collections.Generic;

namespace RABE
{
    /// <summary>
    /// Constant pool tags and opcode tables, as the JVM specification gives them.
    /// </summary>
    public static class Constants
    {
        public const byte UTF8 = 1;
        public const byte INTEGER = 3;
        public const byte FLOAT = 4;
        public const byte LONG = 5;
        public const byte DOUBLE = 6;
        public const byte CLASS = 7;
        public const byte STRING = 8;
        public const byte FIELDREF = 9;
        public const byte METHODREF = 10;
        public const byte INTERFACEMETHODREF = 11;
        public const byte NAMEANDTYPE = 12;
        public const byte METHODHANDLE = 15;
        public const byte METHODTYPE = 16;
        public const byte DYNAMIC = 17;
        public const byte INVOKEDYNAMIC = 18;
        public const byte MODULE = 19;
        public const byte PACKAGE = 20;

        public const byte IINC = 0x84;
        public const byte TABLESWITCH = 0xAA;
        public const byte LOOKUPSWITCH = 0xAB;
        public const byte WIDE = 0xC4;

        /// <summary>
        /// Valued with the pool tags, so (byte)Tag is the tag byte of the class file.
        /// </summary>
        public enum ConstantType
        {
            Utf8 = UTF8,
            Integer = INTEGER,
            Float = FLOAT,
            Long = LONG,
            Double = DOUBLE,
            Class = CLASS,
            String = STRING,
            Fieldref = FIELDREF,
            Methodref = METHODREF,
            InterfaceMethodref = INTERFACEMETHODREF,
            NameAndType = NAMEANDTYPE,
            MethodHandle = METHODHANDLE,
            MethodType = METHODTYPE,
            Dynamic = DYNAMIC,
            InvokeDynamic = INVOKEDYNAMIC,
            Module = MODULE,
            Package = PACKAGE
        }

        /// <summary>
        /// An operand's width: 1, 2 or 4 bytes.
        /// </summary>
        public enum Vars { Byte, Short, Int }

        /// <summary>
        /// What an instruction's operands refer to: nothing, a constant pool index, or any other
        /// value (local variable, branch offset, immediate, array type).
        /// </summary>
        public enum EntryTypes { None, ConstantPool, Value }

        /// <summary>
        /// Lower case mnemonics by opcode; null where no opcode is assigned.
        /// </summary>
        public static string[] Opcode_Names = new string[256];

        /// <summary>
        /// Each opcode's fixed operand byte count. WIDE, tableswitch and lookupswitch stay 0.
        /// </summary>
        public static byte[] OpcodeOperands = new byte[256];

        /// <summary>
        /// Each opcode's operand widths in order, empty where it has none.
        /// </summary>
        public static List<Vars>[] OpcodeTypes = new List<Vars>[256];

        public static EntryTypes[] OpcodeEntryTypes = new EntryTypes[256];

        static Constants()
        {
            string[] names = ("nop aconst_null iconst_m1 iconst_0 iconst_1 iconst_2 iconst_3 iconst_4 iconst_5 " +
                "lconst_0 lconst_1 fconst_0 fconst_1 fconst_2 dconst_0 dconst_1 bipush sipush ldc ldc_w ldc2_w " +
                "iload lload fload dload aload iload_0 iload_1 iload_2 iload_3 lload_0 lload_1 lload_2 lload_3 " +
                "fload_0 fload_1 fload_2 fload_3 dload_0 dload_1 dload_2 dload_3 aload_0 aload_1 aload_2 aload_3 " +
                "iaload laload faload daload aaload baload caload saload istore lstore fstore dstore astore " +
                "istore_0 istore_1 istore_2 istore_3 lstore_0 lstore_1 lstore_2 lstore_3 fstore_0 fstore_1 " +
                "fstore_2 fstore_3 dstore_0 dstore_1 dstore_2 dstore_3 astore_0 astore_1 astore_2 astore_3 " +
                "iastore lastore fastore dastore aastore bastore castore sastore pop pop2 dup dup_x1 dup_x2 " +
                "dup2 dup2_x1 dup2_x2 swap iadd ladd fadd dadd isub lsub fsub dsub imul lmul fmul dmul idiv " +
                "ldiv fdiv ddiv irem lrem frem drem ineg lneg fneg dneg ishl lshl ishr lshr iushr lushr iand " +
                "land ior lor ixor lxor iinc i2l i2f i2d l2i l2f l2d f2i f2l f2d d2i d2l d2f i2b i2c i2s lcmp " +
                "fcmpl fcmpg dcmpl dcmpg ifeq ifne iflt ifge ifgt ifle if_icmpeq if_icmpne if_icmplt if_icmpge " +
                "if_icmpgt if_icmple if_acmpeq if_acmpne goto jsr ret tableswitch lookupswitch ireturn lreturn " +
                "freturn dreturn areturn return getstatic putstatic getfield putfield invokevirtual " +
                "invokespecial invokestatic invokeinterface invokedynamic new newarray anewarray arraylength " +
                "athrow checkcast instanceof monitorenter monitorexit wide multianewarray ifnull ifnonnull " +
                "goto_w jsr_w breakpoint").Split(' ');
            names.CopyTo(Opcode_Names, 0);
            Opcode_Names[0xFE] = "impdep1";
            Opcode_Names[0xFF] = "impdep2";

            for (int op = 0; op < 256; op++) { OpcodeTypes[op] = new List<Vars>(); }
            // bipush, ldc, the loads and stores that take an index, ret, newarray
            Operands(new[] { Vars.Byte }, 0x10, 0x12, 0x15, 0x16, 0x17, 0x18, 0x19, 0x36, 0x37, 0x38, 0x39, 0x3A, 0xA9, 0xBC);
            // sipush, ldc_w, ldc2_w, the if* branches with goto and jsr, field access and the three
            // invokes, new, anewarray, checkcast, instanceof, ifnull, ifnonnull
            Operands(new[] { Vars.Short }, 0x11, 0x13, 0x14, 0xB2, 0xB3, 0xB4, 0xB5, 0xB6, 0xB7, 0xB8, 0xBB, 0xBD, 0xC0, 0xC1, 0xC6, 0xC7);
            for (int op = 0x99; op <= 0xA8; op++) { Operands(new[] { Vars.Short }, op); }
            Operands(new[] { Vars.Int }, 0xC8, 0xC9);
            Operands(new[] { Vars.Byte, Vars.Byte }, IINC);
            Operands(new[] { Vars.Short, Vars.Byte, Vars.Byte }, 0xB9, 0xBA);
            Operands(new[] { Vars.Short, Vars.Byte }, 0xC5);

            // ldc, ldc_w, ldc2_w, get/put field and static, the five invokes, new, anewarray,
            // checkcast, instanceof, multianewarray
            foreach (int op in new[] { 0x12, 0x13, 0x14, 0xB2, 0xB3, 0xB4, 0xB5, 0xB6, 0xB7, 0xB8, 0xB9, 0xBA, 0xBB, 0xBD, 0xC0, 0xC1, 0xC5 })
            {
                OpcodeEntryTypes[op] = EntryTypes.ConstantPool;
            }
        }

        /// <summary>
        /// Gives each opcode these operand widths, their byte count and the Value entry type.
        /// </summary>
        private static void Operands(Vars[] widths, params int[] opcodes)
        {
            foreach (int op in opcodes)
            {
                OpcodeTypes[op].AddRange(widths);
                foreach (Vars width in widths)
                {
                    OpcodeOperands[op] += (byte)(width == Vars.Byte ? 1 : width == Vars.Short ? 2 : 4);
                }
                OpcodeEntryTypes[op] = EntryTypes.Value;
            }
        }
    }
}
