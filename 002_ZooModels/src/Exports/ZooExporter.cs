namespace Zoo.Models.Exports
{
    public class ZooExporter : ZooBaseExporter
    {
    }
}
