/*
 * Persists ASP.NET Core Identity users across two SQLite stores: a main database reached through
 * the argument-less Transaction() and a per-company database reached through
 * Transaction(CompanyId). Create, update and delete touch the main Users table first and then, for
 * cashier users, the company Users table, with the same Id tying the two rows together. The find
 * methods read the main row and stop there for the Support, Manager and Admin roles. For other
 * roles they merge in the company row along with an open-shift flag. The getters and setters only
 * read or change the in-memory user; nothing is stored until UpdateAsync runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AltaLia.EReceipt.DataAccess.Repository;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.Prro.Core.Models;

namespace AltaLia.EReceipt.DataAccess.Identity
{
    public class IdentityUserStorage : SqLiteRepository, IUserPasswordStore<AppIdentityUser>
    {
        private readonly ILogger<IdentityUserStorage> _logger;
        public IdentityUserStorage(ILogger<IdentityUserStorage> logger, IConfiguration configuration) : base(configuration)
        {
            _logger = logger;
        }

        #region Create User Block

        public async Task<IdentityResult> CreateAsync(AppIdentityUser user, CancellationToken cancellationToken)
        {
            try
            {
                //save to the main info about the user
                var res = await SaveUserMainInfo(user);
                // The reference comparison works because SaveUserMainInfo returns that same
                // IdentityResult.Success instance on success. A failed main insert therefore stops
                // here, before the company database is touched.
                if (res != IdentityResult.Success) return res;


                //save info about the user to his company
                return user.IsCashierUser() ? await SaveUserExtendedInfo(user) : IdentityResult.Success;
            }
            catch (Exception e)
            {
                _logger.LogError(e,e.Message);
                // Any exception, including one thrown by the company insert, becomes a Failed
                // result with code Exception, and the inner exception's message is appended when
                // there is one.
                return IdentityResult.Failed(new IdentityError() { Code = "Exception", Description = e.Message + "\n" + e.InnerException?.Message });
            }
        }

        /// <summary>
        /// Save main user data to the main db
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        private async Task<IdentityResult> SaveUserMainInfo(AppIdentityUser user)
        {
            //if the new user is a manager, the account is immediately activated, but also 
            //the cashier account will be deactivated immediately when the license is applied
            if (user.Role != RoleType.Cashier)
                user.IsActive = true;

            
            // A fresh Guid is assigned here, overwriting any Id the caller set.
            // SaveUserExtendedInfo reads the same object, so the company row gets the identical
            // Id.
            user.Id = Guid.NewGuid();
            // The same anonymous object is handed to GenerateSqlInsertFromObject and to
            // ExecuteNonQueryAsync as parameters, so both see identical property names.
            var dtoBaseObject = new
            {
                user.Id,
                user.UserName,
                user.PasswordHash,
                user.ClientId,
                user.Role,
                user.IsActive,
                user.FirstName,
                user.LastName,
                user.CompanyId
            };

            var sql = GenerateSqlInsertFromObject(dtoBaseObject, "Users");

            // The braces below only form a scope; the using var declaration keeps the connection
            // alive until the method returns.
            using var connection = Transaction();
            {
                var res = await ExecuteNonQueryAsync(sql, connection, dtoBaseObject);

                // Exactly one inserted row counts as success; 0 or any other count yields
                // NotExpectedResult.
                if (res != 1)
                    return IdentityResult.Failed(
                        new IdentityError() { Code = "NotExpectedResult", Description = $"Expected insert result 1, got - {res}" });
            }

            return IdentityResult.Success;
        }

        /// <summary>
        /// Save all user account info to the company db
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        private async Task<IdentityResult> SaveUserExtendedInfo(AppIdentityUser user)
        {
            // Only Id and the cashier-specific fields go to the company database. Id is the Guid
            // just assigned in SaveUserMainInfo.
            var dtoExtendedInfo = new
            {
                user.Id,
                user.PrivateKeySerialNumber,
                user.TaxDefinitions,
                user.TinName,
                user.DefaultFiscalNumber,
                user.ProgramRegistrarFiscalNumber
            };

            var sql = GenerateSqlInsertFromObject(dtoExtendedInfo, "Users");

            // CompanyId.ToString() selects the company database, and the table name Users is
            // reused there.
            using var companyConnection = Transaction(user.CompanyId.ToString());
            var res = await ExecuteNonQueryAsync(sql, companyConnection, dtoExtendedInfo);

            if (res != 1)
            {
                _logger.LogError($"[CreateUser to company {user.CompanyId}] Expected insert result 1, got - {res}");
                return IdentityResult.Failed(
                    new IdentityError() { Code = "NotExpectedResult", Description = $"Expected insert result 1, got - {res}" });
            }

            return IdentityResult.Success;
        }
        #endregion

        #region Update User Block

        public async Task<IdentityResult> UpdateAsync(AppIdentityUser user, CancellationToken cancellationToken)
        {
            // ClientId, which the insert writes, is not part of this object.
            var dtoObject = new
            {
                user.Id,
                user.UserName,
                user.PasswordHash,
                user.Role,
                user.IsActive,
                user.FirstName,
                user.LastName,
                user.CompanyId,
            };

            var sql = GenerateSqlUpdateFromObject(dtoObject, "Users", "Id = @Id", new[] { "Id" });

            using (var connection = Transaction())
            {
                try
                {
                    var res = await ExecuteNonQueryAsync(sql, connection, dtoObject);

                    // For cashiers, res is overwritten by the company update, so the result
                    // reflects only that second count. For example, main update 1 and company
                    // update 0 gives NotExpectedResult.
                    if (user.IsCashierUser())
                    {
                        var dtoExtendedInfo = new
                        {
                            user.Id,
                            user.DefaultFiscalNumber,
                            user.PrivateKeySerialNumber,
                            user.TaxDefinitions,
                            user.TinName,
                            user.ProgramRegistrarFiscalNumber
                        };

                        // The company connection is opened while the main connection is still held
                        // by the outer using block.
                        using (var companyConnection = Transaction(user.CompanyId.ToString()))
                        {
                            sql = GenerateSqlUpdateFromObject(dtoExtendedInfo, "Users", "Id = @Id", new[] { "Id" });
                            res = await ExecuteNonQueryAsync(sql, companyConnection, dtoExtendedInfo);
                        }
                    }

                    return res == 1 ? IdentityResult.Success : IdentityResult.Failed(new IdentityError() { Code = "NotExpectedResult", Description = $"Expected insert result 1, got - {res}" });
                }
                catch (Exception e)
                {
                    _logger.LogError(e,e.Message);
                    return IdentityResult.Failed(new IdentityError() { Code = "Exception", Description = e.Message + "\n" + e.InnerException?.Message });
                }
            }
        }
        #endregion

        #region Delete User Block
        public async Task<IdentityResult> DeleteAsync(AppIdentityUser user, CancellationToken cancellationToken)
        {
            var sql = "DELETE FROM Users WHERE Id=@Id";
            using var connection = Transaction();
            {
                try
                {
                    var res = await ExecuteNonQueryAsync(sql, connection, new { user.Id });

                    // The company row is deleted only when the main delete removed exactly one
                    // row. If the main delete removed none, the method fails without opening the
                    // company database.
                    if (res == 1 && user.IsCashierUser())
                    {
                        // A null CompanyId passes null to Transaction.
                        var cashierConnectionString = user.CompanyId?.ToString();
                        using var cashierConnection = Transaction(cashierConnectionString);
                        var cashierSql = "DELETE FROM Users WHERE Users.Id = @Id";
                        res = await ExecuteNonQueryAsync(cashierSql, cashierConnection, new { user.Id });
                    }

                    return res == 1 ? IdentityResult.Success : IdentityResult.Failed(new IdentityError() { Code = "NotExpectedResult", Description = $"Expected delete result 1, got - {res}" });
                }
                catch (Exception e)
                {
                    _logger.LogError(e, e.Message);
                    return IdentityResult.Failed(new IdentityError()
                        { Code = "Exception", Description = e.Message + "\n" + e.InnerException?.Message });
                }
            }
        }
        #endregion

        #region Get Users Block

        public async Task<AppIdentityUser> FindByIdAsync(string userId, CancellationToken cancellationToken)
        {
            const string companySql = "SELECT * FROM Users WHERE Id = @Id";

            //get user from the main db
            AppIdentityUser user;
            using (var companyConnection = Transaction())
            {
                // The id is upper-cased before matching. GetUserIdAsync produces a lower-case Guid
                // string, so an id that round-trips through Identity is compared in upper case.
                user = await GetOneAsync<AppIdentityUser>(companySql, companyConnection, new { Id = userId.ToUpperInvariant() });
            }

            // Returns null when no main row matches.
            if (user == null) return user;

            // NormalizedUserName is not read from the table; it is rebuilt from UserName on every
            // lookup.
            user.NormalizedUserName = user.UserName.ToUpperInvariant();

            //if support, manager or administrator (no company row) -> return
            if (user.Role == RoleType.Support || user.Role == RoleType.Manager || user.Role == RoleType.Admin) return user;

            //if user has valuable company
            const string sql = "SELECT Users.*, IIF(Shifts.Id IS NOT NULL, 1, 0) as IsShiftOpen FROM Users LEFT JOIN Shifts ON Users.Id = Shifts.OpenUserId AND Shifts.ClosedAt IS NULL WHERE Users.Id = @Id";
            // The LEFT JOIN keeps the user row even when there are no shifts. IsShiftOpen is 1
            // when a shift opened by this user has a NULL ClosedAt, and 0 otherwise.
            using var connection = Transaction(user.CompanyId.ToString());
            var extendedUserInfo = await GetOneAsync<AppIdentityUser>(sql, connection, new { Id = userId.ToUpperInvariant() });
            // The company row's values are merged into the main-database user through
            // WithExtendedUserInfo.
            user.WithExtendedUserInfo(extendedUserInfo);

            return user;
        }


        public async Task<AppIdentityUser> FindByNameAsync(string userName, CancellationToken cancellationToken)
        {
            const string mainDbSql = "SELECT * FROM Users WHERE UserName LIKE @UserName";

            //get user from main db
            AppIdentityUser user;
            using (var companyConnection = Transaction())
            {
                // SQLite's LIKE compares ASCII letters without regard to case and treats % and _
                // inside userName as wildcards.
                user = await GetOneAsync<AppIdentityUser>(mainDbSql,companyConnection, new { UserName = userName});
            }

            if (user == null) return user;

            user.NormalizedUserName = user.UserName.ToUpperInvariant();

            //if support, manager or administrator (no company row) -> return
            if (user.Role == RoleType.Support || user.Role == RoleType.Manager || user.Role == RoleType.Admin)
                return user;

            //if user has valuable company
            const string sql = "SELECT Users.*, IIF(Shifts.Id IS NOT NULL, 1, 0) as IsShiftOpen FROM Users LEFT JOIN Shifts ON Users.Id = Shifts.OpenUserId AND Shifts.ClosedAt IS NULL WHERE Users.Id = @Id";
            using var connection = Transaction(user.CompanyId.ToString());
            // Unlike FindByIdAsync, the company lookup uses the Id read from the main row,
            // upper-cased.
            var extendedUserInfo = await GetOneAsync<AppIdentityUser>(sql, connection, new { Id = user.Id.ToString().ToUpperInvariant() });
            user.WithExtendedUserInfo(extendedUserInfo);

            return user;
        }
        #endregion

        /// <summary>
        /// Each getter and setter from here on throws ArgumentNullException for a null user and
        /// otherwise works only on the object in memory.
        /// </summary>
        public Task<string> GetNormalizedUserNameAsync(AppIdentityUser user, CancellationToken cancellationToken)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            return Task.FromResult(user.NormalizedUserName);
        }

        public Task<string> GetPasswordHashAsync(AppIdentityUser user, CancellationToken cancellationToken)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            return Task.FromResult(user.PasswordHash);
        }

        public Task<string> GetUserIdAsync(AppIdentityUser user, CancellationToken cancellationToken)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            return Task.FromResult(user.Id.ToString());
        }

        public Task<string> GetUserNameAsync(AppIdentityUser user, CancellationToken cancellationToken)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            return Task.FromResult(user.UserName);
        }

        public Task<bool> HasPasswordAsync(AppIdentityUser user, CancellationToken cancellationToken)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // An empty hash counts as no password, the same as a null one.
            return Task.FromResult(!string.IsNullOrEmpty(user.PasswordHash));
        }

        public Task SetNormalizedUserNameAsync(AppIdentityUser user, string normalizedName, CancellationToken cancellationToken)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // The change stays in memory until UpdateAsync writes it.
            user.NormalizedUserName = normalizedName;
            return Task.CompletedTask;
        }

        public Task SetPasswordHashAsync(AppIdentityUser user, string passwordHash, CancellationToken cancellationToken)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            user.PasswordHash = passwordHash;
            return Task.CompletedTask;
        }

        public Task SetUserNameAsync(AppIdentityUser user, string userName, CancellationToken cancellationToken)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            user.UserName = userName;
            return Task.CompletedTask;
        }

        /// <summary>
        /// There is nothing to release, because each method opens and disposes its own connections.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
