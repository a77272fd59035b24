/*
 * Gives each test a running FiscalServer on a free local port, in-memory configuration that points
 * the SQLite storage and the registrars at it, and a PKCS#12 key file written for the taxpayer
 * code that server knows. InitializeAsync builds these in that order and ends with one ready
 * registrar. NewRegistrar can add more, each in its own company database. DisposeAsync disposes
 * every registrar made, then deletes the key file and stops the server. Sale is the shared receipt
 * the tests send.
 */
using AltaLia.EReceipt.DataAccess;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.Tests.Signing;
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Core.Services;
using AltaLia.Prro.Documents.Enums;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace AltaLia.EReceipt.Tests.Registrar;

/// <summary>
/// Each test starts its own fiscal server stand-in and company database, and works through a
/// registrar signed in with a key of a taxpayer (EDRPOU 34554363) that the stand-in's data file knows.
/// </summary>
public abstract class RegistrarTestBase : IAsyncLifetime
{
    private const string Password = "Пароль-1";
    /// <summary>
    /// A new file name for each test instance, so no two instances share or delete the same key
    /// file.
    /// </summary>
    private readonly string _keyPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.p12");
    /// <summary>
    /// Every registrar NewRegistrar makes is kept here so DisposeAsync can dispose all of them.
    /// </summary>
    private readonly List<ProgramRegistrar> _registrars = new();
    private WebApplication _fiscalServer;
    protected IConfigurationRoot _configuration;
    protected PrroSqLiteStorage _storage;
    protected ProgramRegistrar _registrar;

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port, and Urls then holds the real address read on
        // the next lines.
        _fiscalServer = FiscalServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await _fiscalServer.StartAsync();
        // The registrars reach the fiscal server under the /fs path of the address just bound.
        _configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["UseMsSql"] = "false",
            ["FiscalServer:Url"] = $"{_fiscalServer.Urls.First()}/fs"
        }).Build();
        await File.WriteAllBytesAsync(_keyPath, TestKeys.Pkcs12("Тестовий Касир", "34554363", Password));
        _storage = new PrroSqLiteStorage(_configuration);
        _registrar = await NewRegistrar(_storage);
    }

    /// <summary>
    /// A registrar of the taxpayer's first register, in a new company database.
    /// </summary>
    protected async Task<ProgramRegistrar> NewRegistrar(PrroSqLiteStorage storage)
    {
        var companyId = Guid.NewGuid().ToString();
        Assert.True(await new DatabaseEditor(_configuration, NullLogger<DatabaseEditor>.Instance).CreateCompanyDatabase(companyId));
        var registrar = new ProgramRegistrar(storage, _configuration);
        // The registrar is added before the asserts below, so one whose login or setup fails is
        // still disposed.
        _registrars.Add(registrar);

        Assert.True(registrar.Login(_keyPath, Password, 1));
        // Single asserts that the key's taxpayer has exactly one business unit, and its first
        // register is the one set up.
        var businessUnit = (await registrar.GetBusinessUnits(companyId)).Single();
        await registrar.Initialize(new ProgramRegistrarInitParameters
        {
            CompanyId = companyId,
            BusinessUnit = businessUnit,
            Information = businessUnit.PrroInfos[0],
            TaxDefinitions = new List<TaxDefinition>
            {
                new() { Letter = 'А', Name = "ПДВ", Percent = 20, Type = TaxType.Tax },
                new() { Letter = 'Б', Name = "Акциз", Percent = 5, Type = TaxType.Excise }
            },
            UserId = Guid.NewGuid().ToString()
        });
        return registrar;
    }

    public async Task DisposeAsync()
    {
        // Registrars are disposed first, while the server they talk to is still running.
        _registrars.ForEach(r => r.Dispose());
        File.Delete(_keyPath);
        await _fiscalServer.DisposeAsync();
    }

    /// <summary>
    /// Bread 120.00 under VAT (А) and water 50.00 under excise (Б), paid 100.00 in cash and 70.00 by card.
    /// </summary>
    protected static CreateReceiptModel Sale() => new()
    {
        TotalAmount = 170m,
        Products = new List<FiscalProduct>
        {
            new() { Code = "1", Name = "Хліб", Quantity = 2, Price = 60m, TotalPrice = 120m, TaxLetters = "А" },
            new() { Code = "2", Name = "Вода", Quantity = 1, Price = 50m, TotalPrice = 50m, TaxLetters = "Б" }
        },
        PaymentInfos = new List<FiscalPayment>
        {
            new() { Type = PaymentType.Cash, Name = "Готівка", Paid = 100m },
            new() { Type = PaymentType.Cashless, Name = "Картка", Paid = 70m }
        }
    };
}
