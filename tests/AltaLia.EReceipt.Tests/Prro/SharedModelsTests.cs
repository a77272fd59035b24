using System.ComponentModel.DataAnnotations;
using AltaLia.EReceipt.SharedModels.Identity;
using Xunit;

namespace AltaLia.EReceipt.Tests.Prro;

public class SharedModelsTests
{
    [Fact]
    public void ModelValidationGivesUkrainianMessages()
    {
        var model = new UserUpdateModel { UserName = "ab", FirstName = "Іван", LastName = "Іваненко" };
        var results = new List<ValidationResult>();

        Validator.TryValidateObject(model, new ValidationContext(model), results, true);

        Assert.Equal("Мінімум 3 символи", Assert.Single(results).ErrorMessage);
    }
}
