/*
 * Checks three things: DataLayer's save methods put binary content into the matching provisioned
 * tables, statements are journaled only while sending to the cloud is switched on, and employee
 * pictures written to disk stay inside the given folder. Stored blobs are read back through
 * StoredBytes, which insists on exactly one row. A save that wrote twice or not at all therefore
 * fails the test.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace DataLayer.Tests
{
    public class PicturesAndSyncTests
    {
        private static byte[] StoredBytes(DataLayer dataLayer, string table, string column)
        {
            DataTable rows = dataLayer.SelectQuery(string.Format("SELECT {0} FROM {1}", column, table));
            Assert.Single(rows.Rows);
            return (byte[])rows.Rows[0][0];
        }

        [Fact]
        public void BlobsComeBackFromTheirTables()
        {
            DataLayer dataLayer = ProvisioningTests.Provision(StandIn.NewDatabaseName());
            // Seed 7 makes the 9000 bytes identical on every run, and their size tests a blob far
            // larger than the three-byte ones.
            byte[] large = new byte[9000];
            new Random(7).NextBytes(large);
            byte[] small = { 1, 2, 3 };

            dataLayer.saveEmployeePictureToDatabase("employee.png", large, "12");
            dataLayer.savePictureToDatabase("visitor.png", small, "5");
            dataLayer.saveEmployeesQRCodeToDatabase("qr.png", small, "12");
            Assert.Equal(1, dataLayer.SaveWarningDocumentToDatabase("warning.pdf", small, "3"));
            // The plate "no plate" stores nothing and returns an empty key; StoredBytes on
            // LprInfoReceived later finds a single row, which confirms it.
            Assert.Equal("", dataLayer.SaveLprPicture("car.jpg", small, "no plate", "1"));
            string key = dataLayer.SaveLprPicture("car.jpg", small, "AB-12-CD", "1");

            Assert.Equal(large, StoredBytes(dataLayer, "EmployeesPicture", "imageBytes"));
            Assert.Equal(small, StoredBytes(dataLayer, "VisitorsPicture", "imageBytes"));
            Assert.Equal(small, StoredBytes(dataLayer, "EmployeesQRCode", "imageBytes"));
            Assert.Equal(small, StoredBytes(dataLayer, "WarningsDocuments", "documentBytes"));
            Assert.Equal(small, StoredBytes(dataLayer, "LprInfoReceived", "imageBytes"));
            // The key returned for a real plate is that row's idLprInfoReceived.
            Assert.Equal(key, dataLayer.SelectQuery("SELECT idLprInfoReceived FROM LprInfoReceived WHERE plate = 'AB-12-CD'").Rows[0][0]);

            // A bare database created without the provisioning scripts has no WarningsDocuments
            // table, and the save reports this with a negative result instead of throwing.
            DataLayer noTables = new DataLayer(StandIn.CreateDatabase(StandIn.NewDatabaseName()), false, true, "", "", false, "");
            Assert.True(noTables.SaveWarningDocumentToDatabase("warning.pdf", small, "3") < 0);
        }

        [Fact]
        public void ChangesAreJournaledWhileSendToCloudIsOn()
        {
            DataLayer dataLayer = ProvisioningTests.Provision(StandIn.NewDatabaseName());
            string[] statements =
            {
                "INSERT INTO Employees (idEmployees, number) VALUES ('1', 10)",
                "update Employees set number = 11 WHERE idEmployees = '1'",
                "Delete From Employees WHERE idEmployees = '1'"
            };
            try
            {
                // Only the three statements run while the flag is on should land in SyncToServer;
                // the insert after switching it off must not.
                dataLayer.SetSendToCloud(true);
                dataLayer.InsertQuery(statements[0]);
                dataLayer.UpdateQuery(statements[1]);
                dataLayer.DeleteQuery(statements[2]);
                dataLayer.SetSendToCloud(false);
                dataLayer.InsertQuery(statements[0]);
            }
            finally
            {
                // This resets the flag even when a step above throws.
                dataLayer.SetSendToCloud(false);
            }

            DataTable journal = dataLayer.SelectQuery("SELECT query FROM SyncToServer");
            // Each journal row holds its statement as base64 of UTF-8; both sides are sorted, so
            // row order does not matter.
            string[] decoded = journal.Rows.Cast<DataRow>().Select(row => Encoding.UTF8.GetString(Convert.FromBase64String((string)row[0]))).ToArray();
            Assert.Equal(statements.OrderBy(s => s), decoded.OrderBy(s => s));
        }

        [Fact]
        public void EmployeePictureIsSavedInsideItsFolderOnly()
        {
            string folder = Path.Combine(Path.GetTempPath(), StandIn.NewDatabaseName(), "pictures");
            byte[] picture;
            // The picture is a real 4x3 PNG, so the saved file can be reopened as a bitmap and its
            // width checked.
            using (Bitmap bitmap = new Bitmap(4, 3))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                picture = stream.ToArray();
            }
            DataLayer dataLayer = new DataLayer();

            // A result of 0 means the file was written; the folder under a fresh temp name did not
            // exist beforehand, so the save has to create it.
            Assert.Equal(0, dataLayer.SaveEmployeePicture(picture, "12.png", folder));
            using (Bitmap saved = new Bitmap(Path.Combine(folder, "12.png")))
            {
                Assert.Equal(4, saved.Width);
            }
            // A name that climbs out with ../ is refused with -1, and no file appears in the
            // parent folder.
            Assert.Equal(-1, dataLayer.SaveEmployeePicture(picture, "../12.png", folder));
            Assert.False(File.Exists(Path.Combine(folder, "..", "12.png")));
        }
    }
}
