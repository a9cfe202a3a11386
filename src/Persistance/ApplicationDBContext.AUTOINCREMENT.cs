/*
 * Entity Framework Core context with one DbSet per stored entity: backend users, roles,
 * permissions and change requests, mobile users and devices, KYC records, reference data such as
 * banks, countries and currencies, and the transaction and settlement tables. The constructor
 * passes the options to BaseDBContext. It then registers the DBFunctions type and the InitialSeed
 * type with that base class, so the database function and seed definitions are tied to every
 * instance of this context.
 */
using ApplicationCore.Common;
using WelreRix.Persistance.Seeds;
using WelreRix.Models.Backend;
using WelreRix.Models.Mobile;
using WelreRix.Models.Transaction;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

namespace WelreRix.Persistance
{
    /// <summary>
    /// Being internal, this class is reachable outside its assembly only as IApplicationDBContext
    /// or as BaseDBContext.
    /// </summary>
    internal class ApplicationDBContext : BaseDBContext, IApplicationDBContext
    {
        #region Declare tables

        public virtual DbSet<User> Users { get; set; }
        public virtual DbSet<UserLevel> UserLevels { get; set; }
        public virtual DbSet<Role> Roles { get; set; }
        public virtual DbSet<Branch> Branches { get; set; }
        public virtual DbSet<Permission> Permissions { get; set; }
        public virtual DbSet<ChangeRequest> ChangeRequests { get; set; }
        public virtual DbSet<ActivityLog> ActivityLogs { get; set; }
        public virtual DbSet<Kyc> Kycs { get; set; }
        public virtual DbSet<KycRequest> KycRequests { get; set; }
        public virtual DbSet<MobileUser> MobileUsers { get; set; }
        public virtual DbSet<MobileDevice> MobileDevices { get; set; }
        public virtual DbSet<MobileAppVersion> MobileAppVersions { get; set; }
        public virtual DbSet<IPGProvider> IPGProviders { get; set; }
        public virtual DbSet<IPGCurrency> IPGCurrencies { get; set; }
        public virtual DbSet<Bank> Banks { get; set; }
        public virtual DbSet<Country> Countries { get; set; }
        public virtual DbSet<Currency> Currencies { get; set; }
        public virtual DbSet<Advertisement> Advertisements { get; set; }
        public virtual DbSet<Notification> Notifications { get; set; }
        public virtual DbSet<SecurityQuestion> SecurityQuestions { get; set; }
        public virtual DbSet<OtpRequest> OtpRequests { get; set; }
        public virtual DbSet<Beneficiary> Beneficiaries { get; set; }
        public virtual DbSet<News> News { get; set; }
        /// <summary>
        /// Sequence counter rows, one per title; compare the sequence_data table that the nextval
        /// function in DBFunctions advances by title.
        /// </summary>
        public virtual DbSet<SequenceData> SequenceData { get; set; }
        public virtual DbSet<CeftTransaction> CeftTransactions { get; set; }
        public virtual DbSet<RemittanceSlab> RemittanceSlab { get; set; }
        public virtual DbSet<CeftSettlement> CeftSettlements { get; set; }
        public virtual DbSet<InstantCeftBalance> InstantCeftBalances { get; set; }
        public virtual DbSet<BillTransaction> BillTransactions { get; set; }
        public virtual DbSet<SavedBiller> SavedBillers { get; set; }
        public virtual DbSet<ThyagaTransaction> ThyagaTransactions { get; set; }
        public virtual DbSet<EchannellingTransaction> EchannellingTransactions { get; set; }
        public virtual DbSet<EchannellingPatient> EchannellingPatients { get; set; }
        #endregion

        /// <summary>
        /// Both registrations below run on every construction, so each new context instance repeats
        /// them.
        /// </summary>
        public ApplicationDBContext(DbContextOptions<ApplicationDBContext> options) : base(options)
        {
            // Auto add functions
            AddDbFunctions<DBFunctions>();

            // Add seeds
            AddSeed<InitialSeed>();
        }

        /// <summary>
        /// Parameterless overload that forwards a default cancellation token, which can never be
        /// cancelled, to the token-taking SaveChangesAsync.
        /// </summary>
        public Task<int> SaveChangesAsync() => SaveChangesAsync(default);
    }
}
