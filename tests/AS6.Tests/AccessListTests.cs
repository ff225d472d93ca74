/*
 * Saves black and white lists through AccessListBO.saveWithItems and reads them back through
 * LoadAll, which loads every tblAccessList row together with its items. The tests pin four rules.
 * Of two values that differ only in case, the list keeps the first. A loaded list that is renamed
 * and saved again adds only the values it does not have yet. A save that fails on any value stores
 * neither the list nor any of its items.
 */
using System.Linq;
using CaltaLia.NET;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.Impl;
using Xunit;

namespace AS6.Tests
{
    // Black and white lists of the admin application, each saved with its values in one transaction and loaded back
    public class AccessListTests
    {
        private static AccessListBO NewList(string name, bool isBlacklist, params string[] values)
        {
            AccessListBO list = new AccessListBO();
            list.AccessList.Name = name;
            list.AccessList.isBlacklist = isBlacklist;
            foreach (string value in values)
            {
                list.AccessListItems.AddValue(value);
            }
            return list;
        }

        // every list of the database with its values
        private static AccessListsBO LoadAll(string cs)
        {
            AccessListsBO lists = new AccessListsBO();
            using (MySqlConnection con = new MySqlConnection(cs))
            {
                foreach (AccessList stored in new AccessListService(con).LoadByQuery("select * from tblAccessList"))
                {
                    AccessListBO list = new AccessListBO();
                    list.AccessList = stored;
                    // The items of each list are loaded separately; a failed load stops the test
                    // here.
                    Assert.True(list.loadAccessListItems(cs));
                    lists.Add(list);
                }
            }
            return lists;
        }

        [Fact]
        public void AListIsSavedWithItsValuesAndLoadedBack()
        {
            string cs = TestDb.Create("as6_ia_lists");
            Assert.True(DatabaseUpdater.CheckDatabase(cs));
            Assert.True(NewList("blocked", true, "10.0.0.1", "badhost", "BADHOST").saveWithItems(cs));
            AccessListBO allowed = NewList("allowed", false, "10.0.0.2");
            Assert.True(allowed.saveWithItems(cs));

            AccessListsBO lists = LoadAll(cs);
            // Lists are found by name through the indexer, and by id, given as a string, through
            // getByID.
            Assert.True(lists["blocked"].AccessList.isBlacklist);
            // Of "badhost" and "BADHOST", only the first is stored.
            Assert.Equal(new[] { "10.0.0.1", "badhost" }, lists["blocked"].AccessListItems.Select(i => i.Value));
            Assert.Equal("10.0.0.2", lists.getByID(allowed.AccessList.idAccessList.ToString()).AccessListItems.Single().Value);
        }

        [Fact]
        public void ALoadedListSavedAgainAddsOnlyItsNewValuesAndAFailedSaveStoresNothing()
        {
            string cs = TestDb.Create("as6_ia_lists_again");
            Assert.True(DatabaseUpdater.CheckDatabase(cs));
            Assert.True(NewList("blocked", true, "10.0.0.1").saveWithItems(cs));
            AccessListBO blocked = LoadAll(cs)["blocked"];
            blocked.AccessList.Name = "denied";
            blocked.AccessListItems.AddValue("10.0.0.1");
            blocked.AccessListItems.AddValue("10.0.0.3");
            Assert.True(blocked.saveWithItems(cs));

            Assert.Equal(new[] { "10.0.0.1", "10.0.0.3" }, LoadAll(cs)["denied"].AccessListItems.Select(i => i.Value));

            // a value longer than its column: neither the list nor its values are stored
            Assert.False(NewList("allowed", false, "10.0.0.2", new string('1', 51)).saveWithItems(cs));
            // One list with its two items remains. The failed "allowed" list left no list row and
            // not even its valid value 10.0.0.2.
            Assert.Equal(1L, SWUtilMySql.getLongByQuery(cs, "select count(*) as n from tblAccessList", "n", -1));
            Assert.Equal(2L, SWUtilMySql.getLongByQuery(cs, "select count(*) as n from tblAccessListItem", "n", -1));
        }
    }
}
