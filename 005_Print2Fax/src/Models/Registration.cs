/*
 * Describes a registration record made of application, operating system, locale and Office details
 * plus the fax preferences. Newtonsoft.Json maps these parts to JSON names such as "app" and "os".
 * Each detail class defines equality over selected fields. Registration.Equals combines the four
 * detail comparisons and leaves out the preferences and the two registration ids. Clone copies
 * another record into this one, updating the existing ApplicationDetails in place and taking the
 * other parts by reference.
 */
using Newtonsoft.Json;

namespace Print2Fax.Models
{
    [JsonObject("registration")]
    public class Registration
    {
        [JsonProperty("app")]
        public ApplicationDetails ApplicationDetails { get; set; }

        [JsonProperty("os")]
        public OSDetails OSDetails { get; set; }

        [JsonProperty("locale")]       
        public LocaleDetails LocaleDetails { get; set; }

        [JsonProperty("office")]      
        public OfficeDetails OfficeDetails { get; set; }

        /// <summary>
        /// Serialized from PreferenceSettings' public properties. It plays no part in Equals.
        /// </summary>
        [JsonProperty("print2FaxSettings")]
        public PreferenceSettings Print2FaxSettings { set; get; }

        /// <summary>
        /// Requires this.ApplicationDetails to be non-null, because only its Name and Version are
        /// overwritten; ApplicationRegistrationId and UserRegistrationId keep their current values.
        /// The other four parts are shared with newObject afterwards, so later edits to one are
        /// visible through the other.
        /// </summary>
        public void Clone(Registration newObject)
        {
            this.ApplicationDetails.Name = newObject.ApplicationDetails.Name;
            this.ApplicationDetails.Version = newObject.ApplicationDetails.Version;
            this.OSDetails = newObject.OSDetails;
            this.LocaleDetails = newObject.LocaleDetails;
            this.OfficeDetails = newObject.OfficeDetails;
            this.Print2FaxSettings = newObject.Print2FaxSettings;
        }

        /// <summary>
        /// Two records are equal when all four detail parts match by their own Equals. A null part
        /// on this record throws NullReferenceException, while a null part on obj only compares
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var registration = obj as Registration;
            if(registration == null)
            {
                return false;
            }

            return ApplicationDetails.Equals(registration.ApplicationDetails) &&
                OSDetails.Equals(registration.OSDetails) &&
                LocaleDetails.Equals(registration.LocaleDetails) &&
                OfficeDetails.Equals(registration.OfficeDetails);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class ApplicationDetails
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("applicationRegistrationId")]
        public string ApplicationRegistrationId { get; set; }

        [JsonProperty("userRegistrationId")]
        public string UserRegistrationId { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Compares only Name and Version, ordinally. Two records with the same name and version
        /// but a different UserRegistrationId compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var applicationDetails = obj as ApplicationDetails;
            if (applicationDetails == null)
            {
                return false;
            }

            return Name == applicationDetails.Name && Version == applicationDetails.Version;            
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class OSDetails
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("bitness")]
        public int Bitness { get; set; }

        /// <summary>
        /// Bitness is part of the match, so the same OS name and version at 32 and 64 bits compare
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var osDetails = obj as OSDetails;
            if (osDetails == null)
            {
                return false;
            }

            return Name == osDetails.Name && Version == osDetails.Version && Bitness == osDetails.Bitness;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class LocaleDetails
    {
        [JsonProperty("timeZoneDisplayName")]
        public string TimeZoneDisplayName { get; set; }

        [JsonProperty("timeZoneOffset")]
        public string TimeZoneOffset { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        public override bool Equals(object obj)
        {
            var localeDetails = obj as LocaleDetails;
            if (localeDetails == null)
            {
                return false;
            }

            // All three strings must match exactly. The offset is compared as text, so two
            // spellings of the same offset differ.
            return TimeZoneDisplayName == localeDetails.TimeZoneDisplayName && TimeZoneOffset == localeDetails.TimeZoneOffset && Language == localeDetails.Language;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class OfficeDetails
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("bitness")]
        public int Bitness { get; set; }

        public override bool Equals(object obj)
        {
            var officeDetails = obj as OfficeDetails;
            if (officeDetails == null)
            {
                return false;
            }

            return Name == officeDetails.Name && Version == officeDetails.Version && Bitness == officeDetails.Bitness;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
