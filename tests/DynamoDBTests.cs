/*
 * Exercises the exported functions of DynamoDBClass against a local DynamoDB endpoint: each test
 * writes records as JSON, reads them back as JSON and checks fields, then updates and deletes.
 * Each test instance gets its own temporary directory and a random suffix that goes into every
 * key, so rows from other tests in the same tables don't interfere, and results that list whole
 * tables are narrowed to the test's own keys with Items. The constructor has to run before any
 * call because it sets the endpoint variable and the credentials. Dispose removes the directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using AscentFunctions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AscentFunctions.Tests
{
    // Runs against the DynamoDB stand-in that stubs/dynamodb/run.sh starts (AWS_ENDPOINT_URL_DYNAMODB).
    [Collection("DynamoDB")]
    public class DynamoDBTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own directory, which is
        /// handed to DllSetAWSCredentials and deleted in Dispose.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// The "N" format gives 32 hexadecimal digits with no hyphens, so keys built by Code stay
        /// plain strings that differ between test instances.
        /// </summary>
        private readonly string _id = Guid.NewGuid().ToString("N");

        public DynamoDBTests()
        {
            // Never the AWS service: without the stand-in's address the calls go to its default port.
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_DYNAMODB",
                Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_DYNAMODB") ?? "http://127.0.0.1:4567");
            // The directory is created before it is passed to DllSetAWSCredentials.
            Directory.CreateDirectory(_dir);
            // Templates writes rows itself with the same key pair and USWest2 and expects
            // DynamoDBClass to read them back, so these arguments and that client have to stay in
            // step.
            DynamoDBClass.DllSetAWSCredentials("local", "local", "Oregon", _dir);
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes any files written into the directory
            // during the test.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Code("CO") gives "CO" followed by the 32 digits of _id, so the same name gives the same
        /// key within one test and a different key in any other test.
        /// </summary>
        private string Code(string name) => name + _id;

        /// <summary>
        /// Builds the JSON that DllRegistrationInsert and DllRegistrationUpdate take; only the
        /// code, company, first name and assurance expiration vary, and the fixed fields are what
        /// Registrations checks after loading.
        /// </summary>
        private static string Registration(string code, string companyId, string firstName, string saExpiration = "2030-01-31")
        {
            return JsonConvert.SerializeObject(new
            {
                RegistrationCode = code, CompanyID = companyId, FirstName = firstName, MiddleName = "",
                LastName = "Smith", InstancesAllowed = 3, RegistrationType = 1, RenewalType = 2, Owner = true,
                ExpirationDate = "2031-06-30", EncryptionKey = "key", LastAccess = "2026-12-01",
                SAExpiration = saExpiration, SARenewalRate = "10", AscentVersion = "9.1"
            });
        }

        /// <summary>
        /// Keeps the entries of the "Items" array whose key field, read as a string, is one of
        /// values; entries without that field drop out, so rows left by other tests are ignored.
        /// </summary>
        private static JToken[] Items(string json, string key, params string[] values)
        {
            return JObject.Parse(json)["Items"].Where(i => values.Contains((string)i[key])).ToArray();
        }

        [Fact]
        public void Registrations()
        {
            // The company is inserted first because the loaded registration is expected to carry
            // the company's Name as CompanyName and its EncryptData flag.
            var company = Code("CO");
            var ann = Code("ANN");
            var bob = Code("BOB");
            Assert.True(DynamoDBClass.DllRegistrationCompanyInsert(
                JsonConvert.SerializeObject(new { CompanyID = company, Name = "Acme", EncryptData = true })));
            Assert.True(DynamoDBClass.DllRegistrationInsert(Registration(ann, company, "Ann")));
            Assert.True(DynamoDBClass.DllRegistrationInsert(Registration(bob, company, "Bob")));

            var loaded = DynamoDBClass.DllRegistrationLoad(ann);
            // The dates are checked in the raw text because JObject.Parse would turn date-like
            // strings into DateTime values; the test expects the exact "yyyy-MM-dd" text back.
            Assert.Contains("\"SAExpiration\":\"2030-01-31\"", loaded);
            Assert.Contains("\"LastAccess\":\"2026-12-01\"", loaded);
            var registration = JObject.Parse(loaded);
            Assert.Equal("Ann", (string)registration["FirstName"]);
            // An empty MiddleName has to come back as "" and not as null or a missing field.
            Assert.Equal("", (string)registration["MiddleName"]);
            Assert.Equal(3, (int)registration["InstancesAllowed"]);
            Assert.True((bool)registration["Owner"]);
            Assert.Equal("Acme", (string)registration["CompanyName"]);
            Assert.True((bool)registration["EncryptData"]);

            // An update with the same code replaces the stored fields, here the first name.
            Assert.True(DynamoDBClass.DllRegistrationUpdate(Registration(ann, company, "Anna")));
            Assert.Equal("Anna", (string)JObject.Parse(DynamoDBClass.DllRegistrationLoad(ann))["FirstName"]);

            // The full list can hold other tests' rows, so only this test's two codes are kept
            // before counting.
            var all = Items(DynamoDBClass.DllRegistrationLoadAll(), "RegistrationCode", ann, bob);
            Assert.Equal(2, all.Length);
            Assert.All(all, r => Assert.Equal("Acme", (string)r["CompanyName"]));

            // A null filter returns every registration of the company; the company id is unique to
            // this test, so the count is exactly two.
            Assert.Equal(2, JObject.Parse(DynamoDBClass.DllRegistrationLoadForGrid(company, null))["Items"].Count());
            // The filter text "Bo" is expected to narrow the grid to the second registration
            // alone.
            var bobs = JObject.Parse(DynamoDBClass.DllRegistrationLoadForGrid(company, "Bo"))["Items"];
            Assert.Equal(bob, (string)bobs.Single()["RegistrationCode"]);

            // After the delete, the grid for the company holds only the first registration.
            Assert.True(DynamoDBClass.DllRegistrationDelete(bob));
            var left = JObject.Parse(DynamoDBClass.DllRegistrationLoadForGrid(company, null))["Items"];
            Assert.Equal(ann, (string)left.Single()["RegistrationCode"]);
        }

        [Fact]
        public void Companies()
        {
            var company = Code("CO");
            Assert.True(DynamoDBClass.DllRegistrationCompanyInsert(
                JsonConvert.SerializeObject(new { CompanyID = company, Name = "Acme", EncryptData = false })));
            Assert.Equal("Acme", (string)JObject.Parse(DynamoDBClass.DllRegistrationCompanyLoad(company))["Name"]);

            Assert.True(DynamoDBClass.DllRegistrationCompanyUpdate(
                JsonConvert.SerializeObject(new { CompanyID = company, Name = "Acme Ltd", EncryptData = true })));
            var updated = JObject.Parse(DynamoDBClass.DllRegistrationCompanyLoad(company));
            Assert.Equal("Acme Ltd", (string)updated["Name"]);
            Assert.True((bool)updated["EncryptData"]);
            Assert.Single(Items(DynamoDBClass.DllRegistrationCompanyLoadAll(), "CompanyID", company));

            // The usage count is zero before any registration names the company, and two after two
            // inserts that reference it.
            Assert.Equal(0, DynamoDBClass.DllRegistrationCompanyUsageCount(company));
            DynamoDBClass.DllRegistrationInsert(Registration(Code("R1"), company, "Ann"));
            DynamoDBClass.DllRegistrationInsert(Registration(Code("R2"), company, "Bob"));
            Assert.Equal(2, DynamoDBClass.DllRegistrationCompanyUsageCount(company));

            // The company delete is expected to succeed even while registrations still reference
            // the company.
            Assert.True(DynamoDBClass.DllRegistrationCompanyDelete(company));
            Assert.Empty(Items(DynamoDBClass.DllRegistrationCompanyLoadAll(), "CompanyID", company));
        }

        [Fact]
        public void SoftwareAssuranceRunsUntilItsExpirationDay()
        {
            var current = Code("NOW");
            var expired = Code("OLD");
            // An empty company id is used; the check does not depend on a company row.
            DynamoDBClass.DllRegistrationInsert(Registration(current, "", "Ann", DateTime.Now.ToString("yyyy-MM-dd")));
            DynamoDBClass.DllRegistrationInsert(Registration(expired, "", "Bob", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd")));

            // An expiration on today's date still counts as current, yesterday's does not, and an
            // unknown code gives false.
            Assert.True(DynamoDBClass.DllCheckSoftwareAssurance(current));
            Assert.False(DynamoDBClass.DllCheckSoftwareAssurance(expired));
            Assert.False(DynamoDBClass.DllCheckSoftwareAssurance(Code("NONE")));
        }

        [Fact]
        public void Templates()
        {
            var first = Code("T1");
            var second = Code("T2");
            // Template rows are written straight to the TemplateStore table with the same key pair
            // and region that the constructor passes to DynamoDBClass.
            using (var client = new AmazonDynamoDBClient("local", "local", RegionEndpoint.USWest2))
            {
                foreach (var id in new[] { first, second })
                {
                    client.PutItem(new PutItemRequest
                    {
                        TableName = "TemplateStore",
                        Item = new Dictionary<string, AttributeValue>
                        {
                            ["Id"] = new AttributeValue { S = id },
                            ["Version"] = new AttributeValue { S = "1" },
                            ["Description"] = new AttributeValue { S = "Floor plan" },
                            ["SamplePdf"] = new AttributeValue { S = "sample.pdf" },
                            ["TemplateFile"] = new AttributeValue { S = "plan.tpl" },
                            ["Thumbnail"] = new AttributeValue { S = " " }
                        }
                    });
                }
            }

            var template = JObject.Parse(DynamoDBClass.DllTemplateStoreLoad(first));
            // The Id attribute comes back under the name "Name", which is also the field Items
            // filters on at 389.
            Assert.Equal(first, (string)template["Name"]);
            Assert.Equal("Floor plan", (string)template["Description"]);
            Assert.Equal("", (string)template["Thumbnail"]);
            Assert.Equal(2, Items(DynamoDBClass.DllTemplateStoreLoadAll(), "Name", first, second).Length);
        }

        [Fact]
        public void Instances()
        {
            var registration = Code("REG");
            var first = Code("I1");
            var second = Code("I2");
            Assert.True(DynamoDBClass.DllInstanceInsert(JsonConvert.SerializeObject(
                new { ID = first, MacAddress = "00:11", RegistrationCode = registration, ComputerName = "PC1", MachineID = "M1" })));
            Assert.True(DynamoDBClass.DllInstanceInsert(JsonConvert.SerializeObject(
                new { ID = second, MacAddress = "00:22", RegistrationCode = registration, ComputerName = "PC2", MachineID = "M2" })));
            // The registration code is unique to this test, so listing by it finds exactly the two
            // instances inserted.
            Assert.Equal(2, JObject.Parse(DynamoDBClass.DllInstancesLoadAll(registration))["Items"].Count());

            // Instances are updated and deleted by ID; only ComputerName changes here.
            Assert.True(DynamoDBClass.DllInstanceUpdate(JsonConvert.SerializeObject(
                new { ID = first, MacAddress = "00:11", RegistrationCode = registration, ComputerName = "Renamed", MachineID = "M1" })));
            Assert.Equal("Renamed", (string)Items(DynamoDBClass.DllInstancesLoadAll(registration), "ID", first).Single()["ComputerName"]);

            Assert.True(DynamoDBClass.DllInstanceDelete(second));
            var left = JObject.Parse(DynamoDBClass.DllInstancesLoadAll(registration))["Items"];
            Assert.Equal(first, (string)left.Single()["ID"]);
        }

        [Fact]
        public void InternetCheckPingsTheSetAddress()
        {
            // Pointing the check at the loopback address lets it succeed without outside network
            // access; the variable stays set for the rest of the process.
            Environment.SetEnvironmentVariable("PING_ADDRESS", "127.0.0.1");
            Assert.True(DynamoDBClass.DllCheckInternetAvailable());
        }

        [Fact]
        public void ErrorPaths()
        {
            // Malformed JSON is expected to throw some JsonException rather than return false.
            Assert.ThrowsAny<JsonException>(() => DynamoDBClass.DllRegistrationInsert("{not json"));

            // Empty keys, without the directory argument; the next test's constructor calls
            // DllSetAWSCredentials again with the working keys.
            DynamoDBClass.DllSetAWSCredentials("", "", "Oregon");
            // With no key, a load returns the text "No key" and an insert returns false instead of
            // throwing.
            Assert.Equal("No key", DynamoDBClass.DllRegistrationLoad(Code("R")));
            Assert.False(DynamoDBClass.DllRegistrationInsert(Registration(Code("R"), "", "Ann")));
        }
    }
}
