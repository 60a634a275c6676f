/*
 * Turns a model name into a new importer or exporter, matching the name case-insensitively through
 * ToLower, so "Fish", "fish" and "FISH" all give a FishImporter or FishExporter. An unknown name
 * never yields null: the base ZooBase importer or exporter is returned with LastError filled in,
 * so callers must check LastError to tell a fallback from a real "zoobase" request.
 */
namespace Zoo.Models
{
    using global::Zoo.Models.Exports;
    using global::Zoo.Models.Imports;

    /// <summary>
    /// Simple factory for getting importers and exporters and about anything else that needs to be created as
    /// just plain old text.
    /// </summary>
    public static class ZooModelsFactory
    {
        public static ZooBaseImporter GetImporter(string ModelName)
        {
            ZooBaseImporter result = null;

            // A null ModelName throws here because ToLower is called on it; no null check comes
            // first.
            switch (ModelName.ToLower())
            {
                case "zoobase":
                    result = new ZooBaseImporter();
                    break;
                case "zoo":
                    result = new ZooImporter();
                    break;
                case "aquarium":
                    result = new AquariumImporter();
                    break;
                case "animal":
                    result = new AnimalImporter();
                    break;
                case "fish":
                    result = new FishImporter();
                    break;
                case "mammal":
                    result = new MammalImporter();
                    break;
                // With a name such as "Bird", the result is a plain ZooBaseImporter whose
                // LastError reads "Unable to create 'BirdImporter', ensure the type exists and is
                // spelled correctly."
                default:
                    result = new ZooBaseImporter();
                    result.LastError = string.Format("Unable to create '{0}Importer', ensure the type exists and is spelled correctly.", ModelName);
                    break;
            }

            return result;
        }

        public static ZooBaseExporter GetExporter(string ModelName)
        {
            ZooBaseExporter result = null;

            // Same names and the same fallback rule as GetImporter.
            switch (ModelName.ToLower())
            {
                case "zoobase":
                    result = new ZooBaseExporter();
                    break;
                case "zoo":
                    result = new ZooExporter();
                    break;
                case "aquarium":
                    result = new AquariumExporter();
                    break;
                case "animal":
                    result = new AnimalExporter();
                    break;
                case "fish":
                    result = new FishExporter();
                    break;
                case "mammal":
                    result = new MammalExporter();
                    break;
                default:
                    result = new ZooBaseExporter();
                    result.LastError = string.Format("Unable to create '{0}Exporter', ensure the type exists and is spelled correctly.", ModelName);
                    break;
            }

            return result;
        }
    }
}
