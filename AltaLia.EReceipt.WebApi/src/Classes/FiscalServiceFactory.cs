/*
 * Builds, caches and releases fiscal-registrar instances keyed by fiscal number. CreateNew logs a
 * fresh registrar in with the supplied private key and checks that the key's user sees that
 * registrar as active among the company's business units. It then initializes the registrar and
 * caches it. The lookups search that cache by key, by instance, by key serial number or by
 * business unit entity, and Delete disposes and evicts an entry. One lock serializes insertion
 * against removal.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using AltaLia.EReceipt.Models;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.Utils;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Services;

namespace AltaLia.EReceipt.WebApi.Classes
{
  public class FiscalServiceFactory
  {
    private readonly IServiceProvider _serviceProvider;
    private PrivateKeysService _privateKeysService;
    private readonly ConcurrentDictionary<long, IProgramRegistrar> _instances = new();
    private readonly object _lock = new();

    public FiscalServiceFactory(IServiceProvider serviceProvider, PrivateKeysService privateKeysService)
    {
      _serviceProvider = serviceProvider;
      _privateKeysService = privateKeysService;
    }

    public async Task<IProgramRegistrar> CreateNew(InternalProgramRegistrarInitParameters initParameters)
    {
      var instance = _serviceProvider.GetRequiredService<IProgramRegistrar>();
      var isLogged = ProgramRegistrarUtils.ProgramRegistrarLogin(initParameters.PrivateKey, instance);

      if (!isLogged) throw new Exception($"Помилка зчитування ключа підпису");

      var businessUnits = await instance.GetBusinessUnits(initParameters.CompanyId);
      var (selectedBusinessUnit, prroInfo) = businessUnits.FindBusinessUnitAndRegistrar(initParameters.FiscalNumber);

      // This catches both a registrar that was not found (null) and one found but inactive. The
      // instance is disposed before throwing.
      if (prroInfo is not { IsActive: true })
      {
        instance.Dispose();
        throw new Exception($"Користувач не має доступу до ПРРО {initParameters.FiscalNumber}");
      }

      await instance.Initialize(new ProgramRegistrarInitParameters
      {
        CompanyId = initParameters.CompanyId,
        BusinessUnit = selectedBusinessUnit,
        Information = prroInfo,
        TaxDefinitions = initParameters.TaxDefinition,
        UserId = initParameters.User.Id.ToString()
      });

      lock (_lock)
      {
        // If the fiscal number is already cached, TryAdd leaves the stored instance in place. The
        // indexer below then returns that stored one, not the instance just initialized.
        _instances.TryAdd(initParameters.FiscalNumber, instance);
      }

      return _instances[initParameters.FiscalNumber];
    }

    public long GetInstanceId(IProgramRegistrar registrar)
    {
      // Compares by reference over a snapshot of the keys, and throws when the instance is not
      // cached.
      foreach (var fiscalNumber in _instances.Keys.ToList())
      {
        if (_instances[fiscalNumber] == registrar)
          return fiscalNumber;
      }

      throw new ArgumentOutOfRangeException(nameof(registrar), "Instance not found");
    }

    public IProgramRegistrar Get(long? fiscalNumber)
    {
      if (!fiscalNumber.HasValue) return null;
      return _instances.TryGetValue(fiscalNumber.Value, out var instance) ? instance : null;
    }

    public IEnumerable<IProgramRegistrar> GetAllByPrivateKeySerialNumber(string serialNumber)
    {
      if (string.IsNullOrWhiteSpace(serialNumber)) return new List<IProgramRegistrar>();
      // This is a deferred query, so it runs against the cache when enumerated, not when returned.
      return _instances.Where(i => i.Value.PrivateKeySerialNumber.Equals(serialNumber)).Select(item => item.Value);
    }

    public List<IProgramRegistrar> GetAllByBusinessUnitEntity(long entity)
    {
      // Registrars with no current business unit never match, because a null entity equals no long
      // value.
      return _instances.Where(i => i.Value.CurrentBusinessUnit?.Entity == entity).Select(item => item.Value).ToList();
    }
    
    public void Delete(long fiscalNumber)
    {
      lock (_lock)
      {
        if (_instances.Remove(fiscalNumber, out var registrar))
          registrar.Dispose();
      }
    }
  }
}
