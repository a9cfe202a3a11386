/*
 * Supplies the fixed starting data of the database through Entity Framework Core's HasData. The
 * seeded rows are one admin user, one role and one branch, the user levels, the permission groups,
 * an app version, security questions, number sequences, and one IPG provider with its currencies.
 * The bank, country and currency lists are read from JSON files under the application's base
 * directory. Initialize only records this data in the model; it reaches the database through
 * migrations, which compare seeded rows by primary key and emit inserts, updates or deletes when
 * they change. Several rows refer to each other only by plain values, such as the user's role and
 * branch_code and the provider_bank_code shared by the provider and currency rows, so those values
 * must change together.
 */
using WelreRix.Models.Backend;
using WelreRix.Models.Mobile;
using WelreRix.Models.Transaction;
using WelreRix.Services.Backend;
using ApplicationCore.Common.Interfaces;
using ApplicationCore.Common.Utils;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;

namespace WelreRix.Persistance.Seeds
{
    /// <summary>
    /// Implements IDBSeeder; all work happens in Initialize, which receives the ModelBuilder of the
    /// model being built.
    /// </summary>
    public class InitialSeed : IDBSeeder
    {
        /// <summary>
        /// Each Builder.Entity block configures seed rows for one entity type. Key values only need
        /// to be unique within their own type, which is why several types start at id 1.
        /// </summary>
        public void Initialize(ModelBuilder Builder)
        {
            // seed admin user
            Builder.Entity<User>(entity =>
            {
                // HasData needs explicit key values even for database-generated keys, hence id =
                // 1. role = 1 matches the seeded Role's id, and branch_code "001" matches the
                // seeded Branch. The password is whatever SupportUtils.CreateMD5 returns for a
                // fixed literal, computed each time the model is built.
                entity.HasData(new User()
                {
                    id = 1,
                    type = "BACKEND",
                    name = "Super Admin",
                    email = "admin@admin.com",
                    contact = "",
                    username = "superadmin",
                    branch_code = "001",
                    role = 1,
                    password = SupportUtils.CreateMD5("123456"),
                    locked = 1
                });
            });

            // seed roles
            Builder.Entity<Role>(entity =>
            {
                // The role's user_level of 100 equals the level number of the top seeded
                // UserLevel, not its id. Its only permission string, super-permission, appears in
                // no seeded Permission group.
                entity.HasData(
                    new Role()
                    {
                        id = 1,
                        user_type = UserTypes.BACKEND,
                        user_level = 100,
                        role_name = "Super Admin",
                        permissions = new List<string> { "super-permission" },
                        locked = 1
                    }
                );
            });

            // seed user levels
            Builder.Entity<UserLevel>(entity =>
            {
                // Ids run 1 to 7, while level numbers are 1, 10, 20, 30, 40, 99 and 100. The
                // user_level values used by the role and the permission groups (20, 99, 100) match
                // these level numbers, not the ids. For example, user_level 99 on Role Management
                // matches the row with id 6.
                entity.HasData(
                    new UserLevel()
                    {
                        id = 1,
                        level = 1,
                        title = "Bottom Level User"
                    },
                    new UserLevel()
                    {
                        id = 2,
                        level = 10,
                        title = "Junior Management"
                    },
                    new UserLevel()
                    {
                        id = 3,
                        level = 20,
                        title = "Middle Management"
                    },
                    new UserLevel()
                    {
                        id = 4,
                        level = 30,
                        title = "Senior Management"
                    },
                    new UserLevel()
                    {
                        id = 5,
                        level = 40,
                        title = "Top Management"
                    },
                    new UserLevel()
                    {
                        id = 6,
                        level = 99,
                        title = "System Admin"
                    },
                    new UserLevel()
                    {
                        id = 7,
                        level = 100,
                        title = "Super Admin"
                    }
                );
            });

            // seed permissions
            Builder.Entity<Permission>(entity =>
            {
                // Fifteen permission groups with ids 1 to 15: twelve belong to BACKEND, and one
                // each belongs to IPGBANK, AUDITOR and KYCUSER. Every group uses user_level 20
                // except Role Management at 99. The strings in each list are the permission names.
                // kyc-view appears in both group 12 (KYCUSER) and group 15 (BACKEND), so a
                // permission name alone does not identify one group.
                entity.HasData(
                    new Permission()
                    {
                        id = 1,
                        user_type = UserTypes.BACKEND,
                        user_level = 20,
                        group_name = "User Management",
                        permissions = new List<string>
                        {
                            "user-view",
                            "user-create",
                            "user-edit",
                            "user-password-reset",
                            "user-approve"
                        }
                    },
                    new Permission()
                    {
                        id = 2,
                        user_type = UserTypes.BACKEND,
                        user_level = 99,
                        group_name = "Role Management",
                        permissions = new List<string>
                        {
                            "role-view",
                            "role-create",
                            "role-edit",
                            "role-approve"
                        }
                    },
                    new Permission()
                    {
                        id = 3,
                        user_type = UserTypes.BACKEND,
                        user_level = 20,
                        group_name = "Bank Management",
                        permissions = new List<string>
                        {
                            "bank-view",
                            "bank-create",
                            "bank-edit",
                            "bank-approve"
                        }
                    },
                    new Permission()
                    {
                        id = 4,
                        user_type = UserTypes.BACKEND,
                        user_level = 20,
                        group_name = "IPG Provider Management",
                        permissions = new List<string>
                        {
                            "ipg-provider-view",
                            "ipg-provider-edit",
                            "ipg-provider-approve",
                            "ipg-provider-currency-view"
                        }
                    },
                    new Permission()
                    {
                        id = 5,
                        user_type = UserTypes.IPGBANK,
                        user_level = 20,
                        group_name = "IPG Currency Management",
                        permissions = new List<string>
                        {
                            "ipg-currency-view",
                            "ipg-currency-edit",
                            "ipg-currency-approve"
                        }
                    },
                    new Permission()
                    {
                        id = 6,
                        user_type = UserTypes.BACKEND,
                        user_level = 20,
                        group_name = "Advertisement Management",
                        permissions = new List<string>
                        {
                            "advertisement-view",
                            "advertisement-create",
                            "advertisement-edit",
                            "advertisement-approve"
                        }
                    },
                    new Permission()
                    {
                        id = 7,
                        user_type = UserTypes.BACKEND,
                        user_level = 20,
                        group_name = "App User Management",
                        permissions = new List<string>
                        {
                            "app-user-view",
                            "app-user-edit",
                            "app-user-approve"
                        }
                    },
                    new Permission()
                    {
                        id = 8,
                        user_type = UserTypes.BACKEND,
                        user_level = 20,
                        group_name = "App Version Management",
                        permissions = new List<string>
                        {
                            "app-version-view",
                            "app-version-create",
                            "app-version-approve"
                        }
                    },
                    new Permission()
                    {
                        id = 9,
                        user_type = UserTypes.BACKEND,
                        user_level = 20,
                        group_name = "Report Management",
                        permissions = new List<string>
                        {
                            "bill-payment-report-view",
                            "send-money-report-view",
                            "thyaga-report-view",
                            "echannelling-report-view",
                            "track-remit-report-view",
                            "settlement-report-view",
                            "insurance-report-view"
                        }
                    },
                    new Permission()
                    {
                        id = 10,
                        user_type = UserTypes.BACKEND,
                        user_level = 20,
                        group_name = "Special Permissions",
                        permissions = new List<string>
                        {
                            "transaction-refund",
                            "transaction-retry"
                        }
                    },
                    new Permission()
                    {
                        id = 11,
                        user_type = UserTypes.AUDITOR,
                        user_level = 20,
                        group_name = "Initech Auditor",
                        permissions = new List<string>
                        {
                            "auditor-dashboard-view"
                        }
                    },
                    new Permission()
                    {
                        id = 12,
                        user_type = UserTypes.KYCUSER,
                        user_level = 20,
                        group_name = "Kyc User",
                        permissions = new List<string>
                        {
                            "kyc-view"
                        }
                    },
                    new Permission()
                    {
                        id = 13,
                        user_type = UserTypes.BACKEND,
                        user_level = 20,
                        group_name = "Notification Management",
                        permissions = new List<string>
                        {
                            "notification-view",
                            "notification-create",
                            "notification-edit",
                            "notification-approve"
                        }
                    },
                    new Permission()
                    {
                        id = 14,
                        user_type = UserTypes.BACKEND,
                        user_level = 20,
                        group_name = "News Management",
                        permissions = new List<string>
                        {
                            "news-view",
                            "news-create",
                            "news-edit",
                            "news-approve"
                        }
                    },
                    new Permission()
                    {
                        id = 15,
                        user_type = UserTypes.BACKEND,
                        user_level = 20,
                        group_name = "Kyc Management",
                        permissions = new List<string>
                        {
                            "kyc-view",
                            "kyc-edit",
                            "kyc-approve"
                        }
                    }
                );
            });


            // seed branches
            Builder.Entity<Branch>(entity =>
            {
                // The only seeded branch; its branch_code is the one the seeded admin user refers
                // to.
                entity.HasData(new Branch()
                {
                    id = 1,
                    branch_code = "001",
                    branch_name = "Head Office",
                    address = "Colombo 07"
                });
            });


            // seed mobile-app-versions
            Builder.Entity<MobileAppVersion>(entity =>
            {
                // A single app version row whose platforms list holds all three MobilePlatforms
                // values.
                entity.HasData(
                    new MobileAppVersion()
                    {
                        id = 1,
                        version = "1.0.1+1",
                        platforms = new List<string>() { MobilePlatforms.ANDROID,  MobilePlatforms.IOS, MobilePlatforms.HUAWEI }
                    }
                );
            });


            // seed mobile-app-security-questions
            Builder.Entity<SecurityQuestion>(entity =>
            {
                // Each row fills the question_en, question_si and question_tm columns. Because ids
                // 1 to 3 are fixed, editing a text here becomes an update in the next migration
                // rather than a new row.
                entity.HasData(
                    new SecurityQuestion()
                    {
                        id = 1,
                        question_en = "What was the name of your first pet?",
                        question_si = "ඔබගේ පළමු සුරතලාගේ නම කුමක්ද?",
                        question_tm = "உங்கள் முதலாவது செல்லப்பிராணியின் பெயர் என்ன?"
                    },
                    new SecurityQuestion()
                    {
                        id = 2,
                        question_en = "Where were you born?",
                        question_si = "ඔබ ඉපදුනේ කොහේද?",
                        question_tm = "நீங்கள் எங்கு பிறந்தீர்கள்?"
                    },
                    new SecurityQuestion()
                    {
                        id = 3,
                        question_en = "What was your childhood nickname?",
                        question_si = "ඔබේ ළමා කාලයේ නම කුමක්ද?",
                        question_tm = "உங்கள் குழந்தை பருவ பெயர் என்ன?"
                    }
                );
            });


            // seed sequences
            Builder.Entity<SequenceData>(entity =>
            {
                // Five sequences share the same range: 10000000000 to 19999999999, which is
                // 10,000,000,000 values of eleven digits each, with current beginning at start and
                // increment 1. These literals exceed the int range, so they are long values.
                // Because seeded rows are kept in step by migrations, changing current here would
                // make the next migration overwrite the stored counter.
                entity.HasData(
                    new SequenceData()
                    {
                        id = 1,
                        title = SequenceGenerator.Sequences.BILL_SEQUENCE,
                        start = 10000000000,
                        end = 19999999999,
                        current = 10000000000,
                        increment = 1
                    },
                    new SequenceData()
                    {
                        id = 2,
                        title = SequenceGenerator.Sequences.CARD_SEQUENCE,
                        start = 10000000000,
                        end = 19999999999,
                        current = 10000000000,
                        increment = 1
                    },
                    new SequenceData()
                    {
                        id = 3,
                        title = SequenceGenerator.Sequences.CEFT_SEQUENCE,
                        start = 10000000000,
                        end = 19999999999,
                        current = 10000000000,
                        increment = 1
                    },
                    new SequenceData()
                    {
                        id = 4,
                        title = SequenceGenerator.Sequences.THYAGA_SEQUENCE,
                        start = 10000000000,
                        end = 19999999999,
                        current = 10000000000,
                        increment = 1
                    },
                    new SequenceData()
                    {
                        id = 5,
                        title = SequenceGenerator.Sequences.ECHANNELLING_SEQUENCE,
                        start = 10000000000,
                        end = 19999999999,
                        current = 10000000000,
                        increment = 1
                    }
                );
            });


            // seed IPG-providers
            Builder.Entity<IPGProvider>(entity =>
            {
                // Its provider_bank_code must match the value on the IPGCurrency rows below. The
                // same rate, 3, is set for all three card brands.
                entity.HasData(
                    new IPGProvider()
                    {
                        id = 1,
                        provider_bank_code = "7481",
                        provider_bank_name = "Globex Trust",
                        provider_logo = "",
                        ipg_rate_amex = 3,
                        ipg_rate_mastercard = 3,
                        ipg_rate_visa = 3,
                        refund_commission = 0.75
                    }
                );
            });


            // seed IPG-currencies
            Builder.Entity<IPGCurrency>(entity =>
            {
                // Two currencies for that provider. USD has a transaction_rate of 360.23 and a
                // settlement_rate of 361.23, one unit higher, plus a bank_charge of 0.50, a
                // convenience_fee of 1 and limits of 10 to 20000. LKR has both rates at 1, no
                // charges, limits of 5000 to 500000, and locked set to 1, which the USD row leaves
                // at its default.
                entity.HasData(
                        new IPGCurrency()
                        {
                            id = 1,
                            provider_bank_code = "7481",
                            currency_code = "USD",
                            transaction_rate = 360.23,
                            settlement_rate = 361.23,
                            bank_charge = 0.50,
                            convenience_fee = 1,
                            min_value = 10,
                            max_value = 20000
                        },
                        new IPGCurrency()
                        {
                            id = 2,
                            provider_bank_code = "7481",
                            currency_code = "LKR",
                            transaction_rate = 1,
                            settlement_rate = 1,
                            bank_charge = 0,
                            convenience_fee = 0,
                            min_value = 5000,
                            max_value = 500000,
                            locked = 1
                        }
                );
            });

            // seed banks
            Builder.Entity<Bank>(entity =>
            {
                // Banks come from Assets/Banks.json under AppDomain.CurrentDomain.BaseDirectory,
                // so the file must sit beside the running application whenever the model is built.
                // Each object in it must carry its own key value, because HasData requires one.
                // The list is passed as a collection, while the two loaders below pass arrays;
                // HasData accepts both.
                List<Bank> banks = SupportUtils.LoadJsonFromFile<List<Bank>>(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets/Banks.json"));
                entity.HasData(banks);
            });



            // seed countries
            Builder.Entity<Country>(entity =>
            {
                // Countries follow the same pattern. The file is read again each time Initialize
                // runs, so editing the JSON changes the model and shows up as seed changes in the
                // next migration.
                List<Country> countries = SupportUtils.LoadJsonFromFile<List<Country>>(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets/Countries.json"));
                entity.HasData(countries.ToArray());

            });



            // seed currencies
            Builder.Entity<Currency>(entity =>
            {
                // Currencies also follow this pattern. This Currency list is separate from the
                // IPGCurrency rows above, and nothing here links the two.
                List<Currency> currencies = SupportUtils.LoadJsonFromFile<List<Currency>>(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets/Currencies.json"));
                entity.HasData(currencies.ToArray());
            });
        }
    }
}
