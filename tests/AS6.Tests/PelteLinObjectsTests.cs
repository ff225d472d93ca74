using System;
using System.Collections.Generic;
using CaltaLia.NET;
using MySql.Data.MySqlClient;
using Xunit;

namespace AS6.Tests
{
    // Legacy row objects (PelteLinObjects / PelteLinObject / SWDataField) on MariaDB
    public class PelteLinObjectsTests
    {
        /// <summary>
        /// The collection creates its objects from this type (typeof(Row)), so it needs no members
        /// of its own.
        /// </summary>
        public class Row : PelteLinObject { }

        /// <summary>
        /// The Created/CreatedBy/Modified/ModifiedBy columns get filled on store with the user name
        /// from SJDBProperty. An insert sets Created and CreatedBy, and an update sets Modified and
        /// ModifiedBy.
        /// </summary>
        private const string Table = "create table tblRow (idRow int auto_increment primary key, Name varchar(50) not null, Amount int not null default 0, "
            + "Price decimal(10,2) null, Created datetime null, CreatedBy varchar(50) null, Modified datetime null, ModifiedBy varchar(50) null)";

        private static PelteLinObjects NewRows()
        {
            PelteLinObjects rows = new PelteLinObjects(typeof(Row));
            rows.FieldDefs.Tablename = "tblRow";
            // idRow is the key: findObjectByID looks rows up by it, and an insert fills it with
            // the new id.
            rows.FieldDefs.Add(new SWDataFieldDef { Fieldname = "idRow", Fieldtype = PelteLinException.SWB_IO_FIELD, Datatype = PelteLinException.SWB_DT_INTEGER });
            rows.FieldDefs.Add(new SWDataFieldDef { Fieldname = "Name", Fieldtype = PelteLinException.SWB_DIRECT_FIELD, Datatype = PelteLinException.SWB_DT_STRING, Fieldsize = 50 });
            rows.FieldDefs.Add(new SWDataFieldDef { Fieldname = "Amount", Fieldtype = PelteLinException.SWB_DIRECT_FIELD, Datatype = PelteLinException.SWB_DT_INTEGER });
            rows.FieldDefs.Add(new SWDataFieldDef { Fieldname = "Price", Fieldtype = PelteLinException.SWB_DIRECT_FIELD, Datatype = PelteLinException.SWB_DT_DECIMAL, AllowedNULL = true });
            foreach (string f in new[] { "Created", "Modified" })
                rows.FieldDefs.Add(new SWDataFieldDef { Fieldname = f, Fieldtype = PelteLinException.SWB_DIRECT_FIELD, Datatype = PelteLinException.SWB_DT_DATE, AllowedNULL = true });
            foreach (string f in new[] { "CreatedBy", "ModifiedBy" })
                rows.FieldDefs.Add(new SWDataFieldDef { Fieldname = f, Fieldtype = PelteLinException.SWB_DIRECT_FIELD, Datatype = PelteLinException.SWB_DT_STRING, AllowedNULL = true });
            return rows;
        }

        /// <summary>
        /// One row reads as id|Name|Amount|Price or '-'|1 if both Created and CreatedBy are
        /// set|ModifiedBy or '-'|1 if Modified is set, and rows are joined with ';'. For example
        /// "1|beta|7|2.50|0|tester|1" is a row inserted by plain SQL and then updated by the
        /// collection.
        /// </summary>
        private static string Dump(string cs)
        {
            List<string> lines = new List<string>();
            using (MySqlConnection con = new MySqlConnection(cs))
            {
                con.Open();
                MySqlDataReader r = new MySqlCommand("select idRow, Name, Amount, ifnull(Price,'-'), CreatedBy is not null and Created is not null, "
                    + "ifnull(ModifiedBy,'-'), Modified is not null from tblRow order by idRow", con).ExecuteReader();
                while (r.Read()) lines.Add(r[0] + "|" + r[1] + "|" + r[2] + "|" + r[3] + "|" + r[4] + "|" + r[5] + "|" + r[6]);
            }
            return string.Join(";", lines);
        }

        [Fact]
        public void LoadEditAndStoreInsertsUpdatesAndDeletes()
        {
            string cs = TestDb.Create("as6_rows");
            TestDb.Exec(cs, Table + "; insert into tblRow (Name, Amount, Price) values ('beta', 1, 2.50), ('alpha', 2, null)");
            SJDBProperty dbp = new SJDBProperty(cs, "tester");
            PelteLinObjects rows = NewRows();
            Assert.True(rows.readCollFromDB(dbp, "select * from tblRow order by idRow"));
            Assert.Equal(2, rows.Count);
            Assert.Equal(2.5m, ((PelteLinObject)rows[0]).getFieldValDecimal("Price", -1));
            // A NULL Price reads as the given default, -1.
            Assert.Equal(-1, ((PelteLinObject)rows[1]).getFieldValDecimal("Price", -1));

            rows.Sortfield = "Name";
            // Sorting only reorders the collection, so rows are still found by id below.
            rows.Sort();
            Assert.Equal("alpha", ((PelteLinObject)rows[0]).getFieldValString("Name", ""));

            rows.findObjectByID("1").getFieldByName("Amount").AsInteger = 7;
            rows.findObjectByID("2").deleteMe();
            Row added = new Row();
            added.initObject(rows);
            added.getFieldByName("Name").AsString = "it's new";
            added.getFieldByName("Amount").AsInteger = 3;
            rows.Add(added);

            Assert.True(rows.storeCollInDB(dbp));
            Assert.Equal("1|beta|7|2.50|0|tester|1;3|it's new|3|-|1|-|0", Dump(cs));
            // The new row gets id 3 although row 2 is deleted in the same store, because
            // auto_increment does not reuse ids.
            Assert.Equal("3", added.IDString);
            // The deleted row leaves the collection once it is stored.
            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { rows.LastIns, rows.LastUpd, rows.LastDel });

            Assert.True(rows.storeCollInDB(dbp));   // nothing changed: nothing is sent
            Assert.Equal(0, rows.LastModified);

            rows.findObjectByID("1").getFieldByName("Amount").AsInteger = 8;
            rows.findObjectByID("1").getFieldByName("Price").AsDecimal = 123456789012m;   // out of range: the update fails
            Assert.False(rows.storeCollInDB(dbp));
            rows.findObjectByID("1").getFieldByName("Price").AsDecimal = 2.5m;
            Assert.True(rows.storeCollInDB(dbp));   // the edit of Amount is still sent
            Assert.StartsWith("1|beta|8|2.50|", Dump(cs));
        }

        [Fact]
        public void JsonRoundTripStoresEditedNewAndRemovedRows()
        {
            string cs = TestDb.Create("as6_rows_json");
            TestDb.Exec(cs, Table + "; insert into tblRow (Name, Amount) values ('alpha', 1), ('beta', 2)");
            SJDBProperty dbp = new SJDBProperty(cs, "tester");
            PelteLinObjects rows = NewRows();
            Assert.True(rows.readCollFromDB(dbp, "select * from tblRow order by idRow"));

            string json = rows.toJSON();
            // toJSON writes every value as a string, ids and numbers included.
            Assert.StartsWith("[{\"idRow\":\"1\",\"Name\":\"alpha\",\"Amount\":\"1\",", json);
            // the grid sends back: the first row edited, the second removed, a new one
            string first = json.Substring(1, json.IndexOf("},{")).Replace("\"Amount\":\"1\"", "\"Amount\":\"5\"");
            // An empty idRow marks a new row, and row 2 is left out of the array so that it gets
            // deleted. The name with a quote and a comma checks the escaping both ways.
            rows.fromJSON<Row>("[" + first + ",{\"idRow\":\"\",\"Name\":\"gamma\",\"Amount\":\"9\"},{\"idRow\":\"\",\"Name\":\"5\\\" disc, red\",\"Amount\":\"4\"}]");

            Assert.True(rows.storeCollInDB(dbp));
            // The new rows get ids 3 and 4 in array order.
            Assert.Equal("1|alpha|5|-|0|tester|1;3|gamma|9|-|1|-|0;4|5\" disc, red|4|-|1|-|0", Dump(cs));
            Assert.Contains("\"Name\":\"5\\\" disc, red\"", rows.toJSON());
        }

        [Fact]
        public void JsonRoundTripKeepsNullDatetimeAndTime()
        {
            string cs = TestDb.Create("as6_j_rows_json_null");
            TestDb.Exec(cs, Table + "; alter table tblRow add Due datetime null, add At time null; insert into tblRow (Name, Amount) values ('alpha', 1)");
            SJDBProperty dbp = new SJDBProperty(cs, "tester");
            PelteLinObjects rows = NewRows();
            rows.FieldDefs.Add(new SWDataFieldDef { Fieldname = "Due", Fieldtype = PelteLinException.SWB_DIRECT_FIELD, Datatype = PelteLinException.SWB_DT_TIMESTAMP, AllowedNULL = true });
            rows.FieldDefs.Add(new SWDataFieldDef { Fieldname = "At", Fieldtype = PelteLinException.SWB_DIRECT_FIELD, Datatype = PelteLinException.SWB_DT_TIME, AllowedNULL = true });
            Assert.True(rows.readCollFromDB(dbp, "select * from tblRow"));

            // NULL datetime and time values must stay NULL through the JSON string form.
            rows.fromJSON<Row>(rows.toJSON());

            Assert.True(((PelteLinObject)rows[0]).getFieldByName("Due").Null);
            Assert.True(((PelteLinObject)rows[0]).getFieldByName("At").Null);
        }

        [Fact]
        public void DeleteObjectKeepsCollectionAndTableAlike()
        {
            string cs = TestDb.Create("as6_j_rows_delete");
            TestDb.Exec(cs, Table + "; insert into tblRow (Name, Amount) values ('a', 1), ('b', 1), ('c', 1), ('d', 1)");
            SJDBProperty dbp = new SJDBProperty(cs, "tester");
            PelteLinObjects rows = NewRows();
            Assert.True(rows.readCollFromDB(dbp, "select * from tblRow order by idRow"));

            // Deleting a middle row and then the last one checks that the collection's indexes
            // stay in step with the table.
            Assert.True(rows.deleteObject(dbp, rows.findObjectByID("2")));   // a middle row
            Assert.True(rows.deleteObject(dbp, rows.findObjectByID("4")));   // the last one

            Assert.Equal("1|a|1|-|0|-|0;3|c|1|-|0|-|0", Dump(cs));
            Assert.Equal(2, rows.Count);
            // The remaining objects keep their order, so c moves up to index 1.
            Assert.Equal("c", ((PelteLinObject)rows[1]).getFieldValString("Name", ""));
        }

        [Fact]
        public void PagingReadsPagesOfAQueryAndOfATable()
        {
            string cs = TestDb.Create("as6_rows_paging");
            // The names are inserted out of order so that only "order by Name" gives abc. f has
            // Amount 0, so the filtered paging below drops it.
            TestDb.Exec(cs, Table + "; insert into tblRow (Name, Amount) values ('g',1),('c',1),('a',1),('f',0),('b',1),('e',1),('d',1)");
            SJDBProperty dbp = new SJDBProperty(cs, "tester");
            PelteLinObjects rows = NewRows();
            Func<string> names = () => { string s = ""; foreach (PelteLinObject o in rows) s += o.getFieldValString("Name", "?"); return s; };

            // Pages hold 3 rows: abc, def, g. The second query supplies the total of 7.
            rows.Listlen = 3;
            Assert.True(rows.readCollFromDBasPart(dbp, "select * from tblRow order by Name", "select count(*) as anz from tblRow"));
            Assert.Equal("abc", names());
            Assert.Equal(7, rows.getTotalRecords(dbp));
            Assert.True(rows.loadNextParts(dbp));
            Assert.Equal("def", names());
            Assert.True(rows.loadNextParts(dbp));
            Assert.Equal("g", names());
            Assert.True(rows.loadPrevParts(dbp));
            Assert.Equal("def", names());

            // With Amount > 0 and Name desc the order is g e d c b a. The expected "dc" are the
            // third and fourth of these.
            Assert.True(rows.readPagingFromDB(dbp, 3, 2, "tblRow", "Name desc", "where Amount > 0"));
            Assert.Equal("dc", names());
        }
    }
}
