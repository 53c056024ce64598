/*
 * Loads a repository's index by deserializing database.xml in the given folder into a Package
 * array. A missing folder raises ConnectionFailureException. A failure to open, read or parse the
 * index raises LocalRepositoryDatabaseException.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Tvt.XmlPackage;

namespace Tvt.Helpcenter.LocalRepositoryIndexProcessor
{
    /// <summary>
    /// Reads the index of a local or UNC repository, database.xml: a Database element of
    /// Package elements.
    /// </summary>
    public static class IndexProcessor
    {
        private const string INDEX_FILE = "database.xml";
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Package[]), new XmlRootAttribute("Database"));

        public static Package[] ReadPackages(string repository)
        {
            // This checks only that the folder exists; a missing database.xml inside it is
            // reported by the catch below.
            if (!Directory.Exists(repository))
            {
                throw new ConnectionFailureException("The repository cannot be reached: " + repository);
            }
            try
            {
                using (FileStream file = File.OpenRead(Path.Combine(repository, INDEX_FILE)))
                {
                    return (Package[])serializer.Deserialize(file);
                }
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException || e is UnauthorizedAccessException)
            {
                // Only the cause's message is kept, not the exception itself.
                throw new LocalRepositoryDatabaseException("The repository index cannot be read: " + e.Message);
            }
        }
    }
}
