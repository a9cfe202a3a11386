/*
 * Holds one KYC record as sixteen KycField<string> entries, each pairing a value with an approved
 * flag, and moves values and flags between records. Copy clones the field objects, so edits to a
 * copy stay separate. SaveFromData builds a stored record from a submission while keeping approved
 * values. SetApproveStatusFromData and UpdateKycStatus carry a reviewer's flags onto a record, and
 * GetCurrentStatus reduces all flags to PENDING or APPROVED. Image values are passed to
 * SupportUtils to save or copy files under a timestamped Images/Kyc folder.
 */
using System.Reflection;
using System.Linq;
using ApplicationCore.Common.Utils;
using System.Runtime.CompilerServices;

namespace WelreRix.Data
{
    public class KycData
    {
        /// <summary>
        /// Any field may be null. Some methods read this instance's fields without a null check:
        /// Copy with images, SetApproveStatusFromData, UpdateKycStatus, and SaveFromData on
        /// originalData. Those methods need the fields set.
        /// </summary>
        private KycField<string> first_name;
        private KycField<string> last_name;
        private KycField<string> dial_code;
        private KycField<string> phone_no;
        private KycField<string> uid_type;
        private KycField<string> uid;
        private KycField<string> nic;
        private KycField<string> email;
        private KycField<string> address_line1;
        private KycField<string> address_line2;
        private KycField<string> city;
        private KycField<string> country;
        private KycField<string> user_image;
        private KycField<string> image1;
        private KycField<string> image2;
        private KycField<string> image3;

        /// <summary>
        /// Each setter assigns the field, then Set assigns it again and fills an empty title with
        /// the snake_case name. For example, setting FirstName to an entry with a null title gives
        /// it the title "first_name", while a title already present is kept.
        /// </summary>
        public KycField<string> FirstName
        {
            get { return first_name; }
            set { first_name = value; Set<string>(value, "first_name", ref first_name); }
        }
        public KycField<string> LastName
        {
            get { return last_name; }
            set { last_name = value; Set<string>(value, "last_name", ref last_name); }
        }
        public KycField<string> DialCode
        {
            get { return dial_code; }
            set { dial_code = value; Set<string>(value, "dial_code", ref dial_code); }
        }
        public KycField<string> PhoneNo
        {
            get { return phone_no; }
            set { phone_no = value; Set<string>(value, "phone_no", ref phone_no); }
        }
        public KycField<string> UIDType
        {
            get { return uid_type; }
            set { uid_type = value; Set<string>(value, "uid_type", ref uid_type); }
        }
        public KycField<string> UID
        {
            get { return uid; }
            set { uid = value; Set<string>(value, "uid", ref uid); }
        }
        public KycField<string> NIC
        {
            get { return nic; }
            set { nic = value; Set<string>(value, "nic", ref nic); }
        }
        public KycField<string> Email
        {
            get { return email; }
            set { email = value; Set<string>(value, "email", ref email); }
        }
        public KycField<string> AddressLine1
        {
            get { return address_line1; }
            set { address_line1 = value; Set<string>(value, "address_line1", ref address_line1); }
        }
        public KycField<string> AddressLine2
        {
            get { return address_line2; }
            set { address_line2 = value; Set<string>(value, "address_line2", ref address_line2); }
        }
        public KycField<string> City
        {
            get { return city; }
            set { city = value; Set<string>(value, "city", ref city); }
        }
        public KycField<string> Country
        {
            get { return country; }
            set { country = value; Set<string>(value, "country", ref country); }
        }
        public KycField<string> UserImage
        {
            get { return user_image; }
            set { user_image = value; Set<string>(value, "user_image", ref user_image); }
        }
        public KycField<string> Image1
        {
            get { return image1; }
            set { image1 = value; Set<string>(value, "image1", ref image1); }
        }
        public KycField<string> Image2
        {
            get { return image2; }
            set { image2 = value; Set<string>(value, "image2", ref image2); }
        }
        public KycField<string> Image3
        {
            get { return image3; }
            set { image3 = value; Set<string>(value, "image3", ref image3); }
        }

        /// <summary>
        /// The copy has its own field objects, so changing a value on the copy leaves the original
        /// as it is.
        /// </summary>
        public KycData Copy(string rootPath = null, bool copyImages = false)
        {
            // Builds the copy through the private fields, so the property setters and their title
            // filling are bypassed. Each clone keeps the source's title, value and approved flag,
            // and a null field stays null.
            KycData copyData = new KycData();
            copyData.first_name = first_name?.Clone();
            copyData.last_name = last_name?.Clone();
            copyData.dial_code = dial_code?.Clone();
            copyData.phone_no = phone_no?.Clone();
            copyData.uid_type = uid_type?.Clone();
            copyData.uid = uid?.Clone();
            copyData.nic = nic?.Clone();
            copyData.email = email?.Clone();
            copyData.address_line1 = address_line1?.Clone();
            copyData.address_line2 = address_line2?.Clone();
            copyData.city = city?.Clone();
            copyData.country = country?.Clone();
            copyData.user_image = user_image?.Clone();
            copyData.image1 = image1?.Clone();
            copyData.image2 = image2?.Clone();
            copyData.image3 = image3?.Clone();
            // The timestamp gives each call its own folder. With a timestamp of 1000, image1 is
            // copied to "Images/Kyc/1000/image1.jpg".
            long time = SupportUtils.GetCurrentTimestamp();
            var savePath = "Images/Kyc/" + time + "/";
            // Image paths are rewritten on the copy's fields only. user_image and image1 are copied
            // unconditionally, image2 and image3 only when set.
            if (copyImages)
            {
                // copyImages requires all four image fields on this instance to be non-null.
                // user_image and image1 are read without a check, and image2 and image3 are
                // dereferenced before their value is tested. Whatever CopyFile returns becomes the
                // copy's value.
                copyData.user_image.value = SupportUtils.CopyFile(rootPath, copyData.user_image.value, savePath + "user_image.jpg");
                copyData.image1.value = SupportUtils.CopyFile(rootPath, copyData.image1.value, savePath + "image1.jpg");
                if (!string.IsNullOrEmpty(copyData.image2.value))
                    copyData.image2.value = SupportUtils.CopyFile(rootPath, copyData.image2.value, savePath + "image2.jpg");
                if (!string.IsNullOrEmpty(copyData.image3.value))
                    copyData.image3.value = SupportUtils.CopyFile(rootPath, copyData.image3.value, savePath + "image3.jpg");
            }
            return copyData;
        }

        /// <summary>
        /// Copies only the approved flags from data onto this record, leaving every value
        /// unchanged. A field missing from data keeps its current flag. Each field present in data
        /// must also be non-null here, or the assignment throws a NullReferenceException.
        /// </summary>
        public void SetApproveStatusFromData(KycData data)
        {
            if (data.first_name != null)
                first_name.approved = data.first_name.approved;
            if (data.last_name != null)
                last_name.approved = data.last_name.approved;
            if (data.dial_code != null)
                dial_code.approved = data.dial_code.approved;
            if (data.phone_no != null)
                phone_no.approved = data.phone_no.approved;
            if (data.uid_type != null)
                uid_type.approved = data.uid_type.approved;
            if (data.uid != null)
                uid.approved = data.uid.approved;
            if (data.nic != null)
                nic.approved = data.nic.approved;
            if (data.email != null)
                email.approved = data.email.approved;
            if (data.address_line1 != null)
                address_line1.approved = data.address_line1.approved;
            if (data.address_line2 != null)
                address_line2.approved = data.address_line2.approved;
            if (data.city != null)
                city.approved = data.city.approved;
            if (data.country != null)
                country.approved = data.country.approved;
            if (data.user_image != null)
                user_image.approved = data.user_image.approved;
            if (data.image1 != null)
                image1.approved = data.image1.approved;
            if (data.image2 != null)
                image2.approved = data.image2.approved;
            if (data.image3 != null)
                image3.approved = data.image3.approved;
        }

        /// <summary>
        /// Merges a reviewer's verdicts into this record, one field at a time, for each field
        /// present in data. If a field is approved here but not in data, the approval is revoked
        /// and the current value is kept. If it is unapproved here but approved in data, it becomes
        /// approved and takes data's value. Matching flags change nothing. For example,
        /// {approved:false, value:"X"} with data {true, "Y"} ends as {true, "Y"}, while {true, "X"}
        /// with data {false, "Y"} ends as {false, "X"}.
        /// </summary>
        public void UpdateKycStatus(KycData data, string rootPath)
        {
            if (data.first_name != null)
            {
                if (first_name.approved && !data.first_name.approved)
                    first_name.approved = false;
                else if (!first_name.approved && data.first_name.approved)
                {
                    first_name.approved = true;
                    first_name.value = data.first_name.value;
                }
            }
            if (data.last_name != null)
            {
                if (last_name.approved && !data.last_name.approved)
                    last_name.approved = false;
                else if (!last_name.approved && data.last_name.approved)
                {
                    last_name.approved = true;
                    last_name.value = data.last_name.value;
                }
            }
            if (data.dial_code != null)
            {
                if (dial_code.approved && !data.dial_code.approved)
                    dial_code.approved = false;
                else if (!dial_code.approved && data.dial_code.approved)
                {
                    dial_code.approved = true;
                    dial_code.value = data.dial_code.value;
                }
            }
            if (data.phone_no != null)
            {
                if (phone_no.approved && !data.phone_no.approved)
                    phone_no.approved = false;
                else if (!phone_no.approved && data.phone_no.approved)
                {
                    phone_no.approved = true;
                    phone_no.value = data.phone_no.value;
                }
            }
            if (data.uid_type != null)
            {
                if (uid_type.approved && !data.uid_type.approved)
                    uid_type.approved = false;
                else if (!uid_type.approved && data.uid_type.approved)
                {
                    uid_type.approved = true;
                    uid_type.value = data.uid_type.value;
                }
            }
            if (data.uid != null)
            {
                if (uid.approved && !data.uid.approved)
                    uid.approved = false;
                else if (!uid.approved && data.uid.approved)
                {
                    uid.approved = true;
                    uid.value = data.uid.value;
                }
            }
            if (data.nic != null)
            {
                if (nic.approved && !data.nic.approved)
                    nic.approved = false;
                else if (!nic.approved && data.nic.approved)
                {
                    nic.approved = true;
                    nic.value = data.nic.value;
                }
            }
            if (data.email != null)
            {
                if (email.approved && !data.email.approved)
                    email.approved = false;
                else if (!email.approved && data.email.approved)
                {
                    email.approved = true;
                    email.value = data.email.value;
                }
            }
            if (data.address_line1 != null)
            {
                if (address_line1.approved && !data.address_line1.approved)
                    address_line1.approved = false;
                else if (!address_line1.approved && data.address_line1.approved)
                {
                    address_line1.approved = true;
                    address_line1.value = data.address_line1.value;
                }
            }
            if (data.address_line2 != null)
            {
                if (address_line2.approved && !data.address_line2.approved)
                    address_line2.approved = false;
                else if (!address_line2.approved && data.address_line2.approved)
                {
                    address_line2.approved = true;
                    address_line2.value = data.address_line2.value;
                }
            }
            if (data.city != null)
            {
                if (city.approved && !data.city.approved)
                    city.approved = false;
                else if (!city.approved && data.city.approved)
                {
                    city.approved = true;
                    city.value = data.city.value;
                }
            }
            if (data.country != null)
            {
                if (country.approved && !data.country.approved)
                    country.approved = false;
                else if (!country.approved && data.country.approved)
                {
                    country.approved = true;
                    country.value = data.country.value;
                }
            }
            if (data.user_image != null)
            {
                if (user_image.approved && !data.user_image.approved)
                    user_image.approved = false;
                else if (!user_image.approved && data.user_image.approved)
                {
                    user_image.approved = true;
                    // An approved image value is not taken as is. CopyFile gets data's value as
                    // the source and this field's current value as the target, the same argument
                    // order Copy uses, and its return becomes the new value. user_image and image1
                    // are copied even when data's value is empty.
                    user_image.value = SupportUtils.CopyFile(rootPath, data.user_image.value, user_image.value);
                }
            }
            if (data.image1 != null)
            {
                if (image1.approved && !data.image1.approved)
                    image1.approved = false;
                else if (!image1.approved && data.image1.approved)
                {
                    image1.approved = true;
                    image1.value = SupportUtils.CopyFile(rootPath, data.image1.value, image1.value);
                }
            }
            if (data.image2 != null)
            {
                if (image2.approved && !data.image2.approved)
                    image2.approved = false;
                else if (!image2.approved && data.image2.approved)
                {
                    image2.approved = true;
                    // image2 and image3 are still marked approved when data's value is empty, but
                    // no copy happens and the current value is kept.
                    if (!string.IsNullOrEmpty(data.image2.value))
                        image2.value = SupportUtils.CopyFile(rootPath, data.image2.value, image2.value);
                }
            }
            if (data.image3 != null)
            {
                if (image3.approved && !data.image3.approved)
                    image3.approved = false;
                else if (!image3.approved && data.image3.approved)
                {
                    image3.approved = true;
                    if (!string.IsNullOrEmpty(data.image3.value))
                        image3.value = SupportUtils.CopyFile(rootPath, data.image3.value, image3.value);
                }
            }
        }

        /// <summary>
        /// Builds the record to store from a new submission: starts from originalData, then
        /// overwrites unapproved fields with this instance's values. originalData is left as it
        /// is.
        /// </summary>
        public KycData SaveFromData(KycData originalData, string rootPath)
        {
            // The folder is fixed before any image is saved, so all four images from one call land
            // in the same timestamped folder.
            long time = SupportUtils.GetCurrentTimestamp();
            var savePath = "Images/Kyc/" + time + "/";
            // Copy without images clones originalData's field objects, so the updates below never
            // change originalData. Every field of originalData must be non-null, because each is
            // dereferenced below.
            KycData updatedDate = originalData.Copy();
            // KycField.SaveFromData decides each field using the approved flag cloned from
            // originalData. Approved values stay and unapproved ones take this submission's value.
            // A field missing from this submission clears the value to null, even when it is
            // approved.
            updatedDate.first_name.SaveFromData(first_name);
            updatedDate.last_name.SaveFromData(last_name);
            updatedDate.dial_code.SaveFromData(dial_code);
            updatedDate.phone_no.SaveFromData(phone_no);
            updatedDate.uid_type.SaveFromData(uid_type);
            updatedDate.uid.SaveFromData(uid);
            updatedDate.nic.SaveFromData(nic);
            updatedDate.email.SaveFromData(email);
            updatedDate.address_line1.SaveFromData(address_line1);
            updatedDate.address_line2.SaveFromData(address_line2);
            updatedDate.city.SaveFromData(city);
            updatedDate.country.SaveFromData(country);
            // The ref argument is the same object the method is called on, so the result lands in
            // updatedDate's own field. An unapproved image gets whatever SaveBase64AsImage returns
            // for this submission's value, savePath and the file name.
            updatedDate.user_image.SaveImageFromData(user_image, ref updatedDate.user_image, rootPath, savePath, "user_image.jpg");
            updatedDate.image1.SaveImageFromData(image1, ref updatedDate.image1, rootPath, savePath, "image1.jpg");
            updatedDate.image2.SaveImageFromData(image2, ref updatedDate.image2, rootPath, savePath, "image2.jpg");
            updatedDate.image3.SaveImageFromData(image3, ref updatedDate.image3, rootPath, savePath, "image3.jpg");
            return updatedDate;
        }

        /// <summary>
        /// Assigns the field and names it. An empty or null title becomes the given snake_case
        /// name, and a non-empty title from the input is kept. A null value leaves the field null
        /// without error.
        /// </summary>
        private void Set<T>(KycField<T> value, string title, ref KycField<T> kycField)
        {
            kycField = value;
            if (kycField != null && string.IsNullOrEmpty(kycField.title))
                kycField.title = title;
        }

        /// <summary>
        /// Returns PENDING if any non-null field is unapproved, and APPROVED otherwise. Null fields
        /// are skipped, so a record whose fields are all null counts as APPROVED. For example,
        /// fifteen approved fields with image3 null give APPROVED, while a single unapproved email
        /// gives PENDING.
        /// </summary>
        public string GetCurrentStatus()
        {
            var type = GetType();
            // Picks up the public properties, which here are the sixteen KycField<string> ones.
            // Each must implement IKycField; otherwise the cast below yields null and reading
            // approved throws.
            var properties = type.GetProperties().Where(x => x.GetAccessors().Any(b => b.IsPublic));
            bool approved = true;
            foreach (var item in properties)
            {
                var val = item.GetValue(this);
                if (val == null)
                    continue;
                var field = val as IKycField;
                // The loop does not stop at the first unapproved field; it scans every property,
                // and only the final flag decides the result.
                if (!field.approved)
                    approved = false;
            }
            if (!approved)
                return KycStatus.PENDING;
            return KycStatus.APPROVED;
        }
    }
}
