using System.Text.Json;

namespace AltaLia.Prro.Core.Settings;

/// <summary>
/// Tax offices by region, read once from Departments.json beside the program; Regions stays
/// null when the file is absent.
/// </summary>
public class DepartmentSettings
{
    public static DepartmentSettings Instance { get; } = new();

    public List<Region> Regions { get; }

    private DepartmentSettings()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "Departments.json");
        if (File.Exists(path))
            Regions = JsonSerializer.Deserialize<List<Region>>(File.ReadAllText(path));
    }
}

public class Region
{
    public int Code { get; set; }
    public string Name { get; set; }
    public List<Department> Departments { get; set; }
}

public class Department
{
    public int Code { get; set; }
    public int DistrictCode { get; set; }
    public string Name { get; set; }
}
