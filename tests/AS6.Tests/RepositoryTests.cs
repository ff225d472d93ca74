using System.ComponentModel.DataAnnotations;
using System.Linq;
using MySql.Data.MySqlClient;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using PelteLin.NET.Dapper.Domain.Entities;
using PelteLin.NET.Dapper.Domain.Services;
using Xunit;

namespace AS6.Tests
{
    // job L12: Repository / EntityService load, save (insert with new id, update of changed columns), delete
    public class RepositoryTests
    {
        public class Item : Entity
        {
            public Item() : base() { this._tablename = "tblItem"; }

            private int _idItem;
            [Key]
            [Editable(false)]
            public int idItem
            {
                get { return _idItem; }
                set { if (_idItem != value) { _idItem = value; this.ChangedAttributes.Add("idItem"); } }
            }
            private string _Name;
            public string Name
            {
                get { return _Name; }
                set { if (_Name != value) { _Name = value; this.ChangedAttributes.Add("Name"); } }
            }
            private int _Amount;
            public int Amount
            {
                get { return _Amount; }
                set { if (_Amount != value) { _Amount = value; this.ChangedAttributes.Add("Amount"); } }
            }
        }

        public class ItemRepository : Repository
        {
            public ItemRepository(System.Data.IDbConnection con) : base(con) { }
            public Item LoadById(int id) { return base.LoadByQuery<Item>("select * from tblItem where idItem = @id", null, new { id = id }).FirstOrDefault(); }
        }

        public class ItemService : EntityService<ItemRepository, Item>
        {
            public ItemService(System.Data.IDbConnection con) : base(new ItemRepository(con)) { }
            public Item LoadById(int id) { return Repository.LoadById(id); }
        }

        [Fact]
        public void SaveInsertsUpdatesChangedColumnsAndDeletes()
        {
            string cs = TestDb.Create("as6_repository");
            TestDb.Exec(cs, "create table tblItem (idItem int auto_increment primary key, Name varchar(50) not null, Amount int not null)");
            using (MySqlConnection con = new MySqlConnection(cs))
            {
                ItemService svc = new ItemService(con);
                Item item = new Item { Name = "first", Amount = 1 };
                Assert.True(svc.Save(item));
                Assert.True(item.idItem > 0);
                Assert.Empty(item.ChangedAttributes);

                Item a = svc.LoadById(item.idItem);
                Item b = svc.LoadById(item.idItem);
                Assert.Empty(a.ChangedAttributes);
                a.Name = "changed";
                b.Amount = 5;
                Assert.True(svc.Save(a));
                Assert.True(svc.Save(b));   // sends only Amount: the Name saved through a stays
                TestDb.Exec(cs, "update tblItem set Amount = 7");
                Assert.True(svc.Save(b));   // nothing changed: nothing is sent
                Item c = svc.LoadById(item.idItem);
                Assert.Equal("changed", c.Name);
                Assert.Equal(7, c.Amount);

                Assert.True(svc.Delete(c));
                Assert.Null(svc.LoadById(item.idItem));
            }
        }

        [Fact]
        public void SaveOfAMissingRequiredValueFails()
        {
            string cs = TestDb.Create("as6_repository_err");
            TestDb.Exec(cs, "create table tblItem (idItem int auto_increment primary key, Name varchar(50) not null, Amount int not null)");
            using (MySqlConnection con = new MySqlConnection(cs))
            {
                Item item = new Item { Amount = 1 };
                Assert.False(new ItemService(con).Save(item));
                Assert.Equal(0, item.idItem);
            }
        }
    }
}
