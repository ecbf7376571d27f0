/*
 * Reads either every class in a jar or, when the path does not end in ".jar", one class file. For
 * each class it prints the version, access flags, this and super class names, the interfaces it
 * implements and its fields. It then prints each method's name with its code listing indented
 * beneath it.
 */
using System;
using System.Collections.Generic;
using RABE;

// Prints what the library reads from a .jar or a .class file: each class's header, fields and
// methods with their code listings.
class Program
{
    static void Main(string[] args)
    {
        List<jClass> classes = new List<jClass>();
        if (args[0].EndsWith(".jar"))
            classes.AddRange(new jJar(args[0]).classes);
        else
            classes.Add(new jClass(null, args[0]));

        foreach (jClass cls in classes)
        {
            Console.WriteLine("class " + cls.ToString() + " (version " + cls.Major() + "." + cls.Minor() + ")");
            Console.WriteLine("  flags: " + cls.AccessFlagsReadable());
            Console.WriteLine("  this: " + cls.ConstantPool[cls.ThisClass()] + ", super: " + cls.ConstantPool[cls.SuperClass()]);
            // Interfaces is numbered from 1, so slot 0 is passed over; each entry is a constant
            // pool index kept as a string.
            for (int i = 1; i < cls.Interfaces.Length; i++)
                Console.WriteLine("  implements " + cls.ConstantPool[int.Parse(cls.Interfaces[i])]);
            foreach (jField field in cls.Fields)
                Console.WriteLine("  field " + field);
            foreach (jMethod method in cls.Methods)
            {
                Console.WriteLine("  method " + method.Name);
                if (method.getCode() != null)
                    Console.WriteLine("    " + method.getCode().CodeStr.Replace("\n", "\n    "));
            }
        }
    }
}
