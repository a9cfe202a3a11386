/*
 * Declares the data-access contract that the services are written against. It exposes one get-only
 * DbSet property per entity, grouped into backend administration, mobile and transaction regions.
 * It also has a parameterless SaveChangesAsync. Callers query and stage changes through the sets
 * and then call SaveChangesAsync to persist them. Because services see only this interface, they
 * do not depend on a concrete Entity Framework Core context.
 */
using WelreRix.Models.Backend;
using WelreRix.Models.Mobile;
using WelreRix.Models.Transaction;
using Microsoft.EntityFrameworkCore;

namespace WelreRix.Persistance
{
    public interface IApplicationDBContext
    {

        #region Backend Data Entities

        DbSet<User> Users { get; }
        DbSet<UserLevel> UserLevels { get; }
        DbSet<Role> Roles { get; }
        DbSet<Branch> Branches { get; }
        DbSet<Permission> Permissions { get; }
        DbSet<ActivityLog> ActivityLogs { get; }
        DbSet<ChangeRequest> ChangeRequests { get; }
        #endregion

        #region Mobile Data Entities

        DbSet<Kyc> Kycs { get; }
        DbSet<KycRequest> KycRequests { get; }
        DbSet<MobileUser> MobileUsers { get; }
        DbSet<MobileDevice> MobileDevices { get; }
        DbSet<MobileAppVersion> MobileAppVersions { get; }
        DbSet<Bank> Banks { get; }
        DbSet<Country> Countries { get; }
        DbSet<Currency> Currencies { get; }
        DbSet<IPGProvider> IPGProviders { get; }
        DbSet<IPGCurrency> IPGCurrencies { get; }
        DbSet<Advertisement> Advertisements { get; }
        DbSet<SecurityQuestion> SecurityQuestions { get; }
        DbSet<OtpRequest> OtpRequests { get; }

        #endregion

        #region Transaction Entities

        DbSet<CeftTransaction> CeftTransactions { get; }
        /// <summary>
        /// RemittanceSlab and SequenceData use singular property names while most other sets are
        /// plural. Code must refer to them by these exact names.
        /// </summary>
        DbSet<RemittanceSlab> RemittanceSlab { get; }
        DbSet<CeftSettlement> CeftSettlements { get; }
        DbSet<InstantCeftBalance> InstantCeftBalances { get; }
        DbSet<BillTransaction> BillTransactions { get; }
        DbSet<SavedBiller> SavedBillers { get; }
        DbSet<ThyagaTransaction> ThyagaTransactions { get; }
        DbSet<EchannellingTransaction> EchannellingTransactions { get; }
        DbSet<EchannellingPatient> EchannellingPatients { get; }
        DbSet<Beneficiary> Beneficiaries { get; }
        DbSet<Notification> Notifications { get; }
        DbSet<News> News { get; }
        DbSet<SequenceData> SequenceData { get; }

        #endregion

        /// <summary>
        /// Saves the changes staged across all sets in one call and returns an int result. It takes
        /// no cancellation token, so a save cannot be cancelled through this interface.
        /// </summary>
        Task<int> SaveChangesAsync();
    }
}
