/*
 * Runs user queries on top of SqLiteRepository and checks login passwords through ASP.NET
 * Identity's UserManager. Each method opens its own connection through Transaction, passing either
 * null or a company id. GetAll and DeleteUserBySerialNumber use both kinds: they take users from
 * one connection, then read or delete rows with the same ids through the other. Company ids are
 * upper-cased before they are bound as parameters.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.SharedModels.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.Services
{
    public class UsersExtraService : SqLiteRepository
    {
        private readonly IServiceProvider _serviceProvider;
        public UsersExtraService(IServiceProvider serviceProvider, IConfiguration configuration) : base(configuration)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task<List<AppIdentityUser>> GetAll(string companyId = null, bool isNeedToIncludeAdmin = false)
        {
            // The first branch returns every user when companyId is null, otherwise that company's
            // users. The second appends role-1 users when requested. UNION ALL keeps duplicates,
            // so a role-1 user also matched by the first branch is returned twice.
            var companySql = "SELECT * " +
                "FROM Users " +
                "WHERE (@CompanyId IS NULL OR CompanyId = @CompanyId) " +
                "UNION ALL " +
                "SELECT * " +
                "FROM Users " +
                "WHERE (@IsNeedToIncludeAdmin = 1 AND Role = 1)";


            ConcurrentBag<AppIdentityUser> users;
            using (var companyConnection = this.Transaction((string)null, IsolationLevel.ReadCommitted))
            {
                // The company id is upper-cased and the flag is sent as 1 or 0 to match the
                // comparisons in the SQL.
                var usersCollection = await GetManyAsync<AppIdentityUser>(companySql, companyConnection, new { CompanyId = companyId?.ToUpperInvariant(), IsNeedToIncludeAdmin = isNeedToIncludeAdmin ? 1 : 0 });
                // A ConcurrentBag is used because the tasks below search it in parallel.
                users = new ConcurrentBag<AppIdentityUser>(usersCollection);
            }
            // Extended info is fetched only when at least one cashier or chief cashier has a
            // company id; otherwise the plain list is returned as is.
            if (!users.Any(s => (s.Role == RoleType.Cashier || s.Role == RoleType.ChiefCashier) && s.CompanyId.HasValue))
                return users.ToList();

            // IsShiftOpen is 1 for a user who opened a shift whose ClosedAt is null, and 0
            // otherwise. A user with several open shifts produces several rows.
            var sql = @"SELECT Users.*, IIF(Shifts.Id IS NOT NULL, 1, 0) as IsShiftOpen FROM Users LEFT JOIN Shifts ON Users.Id = Shifts.OpenUserId AND Shifts.ClosedAt IS NULL";


            var tasks = new List<Task>();
            // One background task runs per company id among cashiers and chief cashiers. Those
            // without a company form their own group, whose null key becomes an empty string
            // through ToString().
            foreach (var user in users.Where(s => s.Role == RoleType.Cashier || s.Role == RoleType.ChiefCashier).GroupBy(s => s.CompanyId))
            {
                tasks.Add(Task.Run(async () =>
                {
                    using var connection = this.Transaction(user.Key.ToString(), IsolationLevel.ReadCommitted);

                    // Reads every user row on that company's connection, not just the users in
                    // this group.
                    var usersExtendedInfo = await GetManyAsync<AppIdentityUser>(sql, connection);

                    foreach (var userExtended in usersExtendedInfo)
                    {
                        var currentUser = users.FirstOrDefault(s => s.Id == userExtended.Id);
                        // A row with no matching id in the first result throws, and await
                        // Task.WhenAll rethrows that exception from GetAll.
                        _ = currentUser ?? throw new ArgumentNullException($"User not found in the {userExtended.CompanyId} table");

                        currentUser.WithExtendedUserInfo(userExtended);
                    }
                }));
            }

            await Task.WhenAll(tasks);

            return users.ToList();
        }

        public async Task<bool> DeactivateUsersByCompanyId(string id, CustomTransaction connection)
        {
            var sql = "UPDATE Users SET IsActive = 0 WHERE CompanyId = @CompanyId";

            // Runs on the caller's CustomTransaction rather than opening its own, and returns true
            // when at least one row changed. A null id throws at ToUpperInvariant.
            var res = await this.ExecuteNonQueryAsync(sql, connection, new { CompanyId = id.ToUpperInvariant() });
            return res > 0;
        }

        public async Task<bool> IsExistAdminUser()
        {
            using var connection = this.Transaction((string)null, IsolationLevel.ReadCommitted);
            var sql = $"SELECT 1 FROM Users WHERE Role = 1";

            return await GetOneAsync<bool>(sql, connection);
        }

        public async Task<AppIdentityUser> GetAdminUser()
        {
            using var connection = this.Transaction((string)null, IsolationLevel.ReadCommitted);
            var sql = $"SELECT * FROM Users WHERE Role = 1";

            return await GetOneAsync<AppIdentityUser>(sql, connection);
        }

        public async Task<AppIdentityUser> FindByNameAsync(string normalizedUserName, string password)
        {
            // A fresh scope is created because UserManager is a scoped service and this class
            // holds only the provider it was given.
            using var scope = _serviceProvider.CreateScope();

            var userManager = scope.ServiceProvider.GetRequiredService<UserManager<AppIdentityUser>>();

            var user = await userManager.FindByNameAsync(normalizedUserName);
            // An unknown name, an inactive user and a wrong password all return null, so the
            // caller cannot tell which check failed.
            if (user == null || !user.IsActive || !await userManager.CheckPasswordAsync(user, password))
                return null;

            return user;
        }

        public async Task<bool> DeleteUserBySerialNumber(string serialNumber, string companyId)
        {
            List<AppIdentityUser> users;
            using (var connection = this.Transaction(companyId, IsolationLevel.ReadCommitted))
            {
                users = (await GetManyAsync<AppIdentityUser>("SELECT * FROM Users WHERE PrivateKeySerialNumber = @SerialNumber", connection, new { SerialNumber = serialNumber }))
                    ?.ToList();
                // No matching users counts as success with nothing to delete; the null check
                // covers GetManyAsync returning null.
                if (users == null || users.Count == 0) return true;

                foreach (var user in users)
                {
                    var res = await this.ExecuteNonQueryAsync("DELETE FROM Users WHERE Id = @Id", connection, new { Id = user.Id.ToString().ToUpperInvariant() });
                }
            }
            // Deletes the same ids through the null connection, reusing the list read on the
            // company connection.
            using (var connection = this.Transaction((string)null, IsolationLevel.ReadCommitted))
            {
                foreach (var user in users)
                {
                    var res = await this.ExecuteNonQueryAsync("DELETE FROM Users WHERE Id = @Id", connection, new { Id = user.Id.ToString().ToUpperInvariant() });
                }
            }
            
            // Returns true on every path that reaches here; the row counts from the deletes are
            // not checked.
            return true;
        }

        public async Task<int> GetClientId()
        {
            // The D format writes the enum's numeric value into the SQL, so ROLE is compared to a
            // number rather than a name.
            var sql = $"SELECT ClientId FROM Users WHERE ROLE = {RoleType.Admin:D}";

            using var connection = this.Transaction((string)null, IsolationLevel.ReadCommitted);
            return await GetOneAsync<int>(sql, connection);
        }
    }

}
