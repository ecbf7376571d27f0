/*
 * Loads a jar archive with DotNetZip into two in-memory lists and writes them back as a new
 * archive. Entries ending in class become parsed classes, and every other entry is kept as raw
 * bytes. Load must run first, through the path constructor or directly, because it sets the path
 * Save uses and the comment both save methods restore. Classes are written before other files, so
 * the output's entry order can differ from the input's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
namespace RABE
{
    public class jJar
    {

        /// <summary>
        /// Each jClass is given this jar as its owner. Its Name is the entry path without .class,
        /// and Save adds that back.
        /// </summary>
        public List<jClass> classes = new List<jClass>();
        public List<OtherFile> files = new List<OtherFile>();
        /// <summary>
        /// Only Load sets this; SaveAs leaves it unchanged, so a later Save still writes to the
        /// loaded path.
        /// </summary>
        string fileName = "";
        public jJar()
        {
        }
        public jJar(string fileName)
        {
            try
            {
                Load(fileName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
        }
        /// <summary>
        /// A linear, case-sensitive scan that returns the first exact match, e.g. com/x/A for entry
        /// com/x/A.class, or null when nothing matches.
        /// </summary>
        public jClass LookupClass(string name)
        {
            foreach (jClass cl in classes)
            {
                if (cl.Name == name)
                    return cl;
            }
            return null;
        }
        public void Load(string fileName)
        {
            this.fileName = fileName;
            // Clearing first means a reload replaces the lists instead of appending to them.
            classes.Clear();
            files.Clear();
            try
            {
                using (ZipFile zip = ZipFile.Read(fileName))
                {
                    byte[] readBuffer;
                    foreach (ZipEntry entry in zip)
                    {
                        // Only the letters class are tested, without the dot, so any entry whose
                        // name ends in them is parsed as a class.
                        if (entry.FileName.EndsWith("class"))
                        {
                            // One reader, read to its end: a single Read may return fewer
                            // bytes than the entry holds.
                            using (Stream reader = entry.OpenReader())
                            using (MemoryStream copy = new MemoryStream())
                            {
                                reader.CopyTo(copy);
                                readBuffer = copy.ToArray();
                            }
                            classes.Add(new jClass(this,readBuffer));
                            // Replace strips every occurrence of .class in the path, not only the
                            // ending.
                            classes.Last().Name = entry.FileName.Replace(".class", "");
                        }
                        else
                        {
                            byte[] hex;
                            using (Stream reader = entry.OpenReader())
                            using (MemoryStream copy = new MemoryStream())
                            {
                                reader.CopyTo(copy);
                                hex = copy.ToArray();
                            }
                            files.Add(new OtherFile(entry.FileName,hex));
                        }
                    }
                    // Kept so Save and SaveAs can write the archive comment back.
                    comment = zip.Comment;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public void Save()
        {
            using (ZipFile zip = new ZipFile())
            {
                foreach (jClass cl in classes)
                {
                    zip.AddEntry(cl.Name + ".class", cl.hex);
                }
                foreach (OtherFile f in files)
                {
                    zip.AddEntry(f.name,f.hex);
                }
                zip.Comment = comment;
                zip.Save(fileName);
            }
        }
        string comment;
        public void SaveAs(string fileName)
        {
            using (ZipFile zip = new ZipFile())
            {
                foreach (jClass cl in classes)
                {
                    zip.AddEntry(cl.Name+".class", cl.hex);
                }
                foreach (OtherFile f in files)
                {
                    zip.AddEntry(f.name,f.hex);
                }
                zip.Comment = comment;
                zip.Save(fileName);
            }
        }
        public override string ToString()
        {
            // Keeps the text after the last backslash and removes .jar, so C:\libs\app.jar gives
            // app; a path with forward slashes keeps its directories.
            return fileName.Substring(fileName.LastIndexOf("\\") +1).Replace(".jar","");
        }
    }
}
