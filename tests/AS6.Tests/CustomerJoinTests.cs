/*
 * Tests of CustomerHandling.joinCustomers and testJoinCustomers on two customers that share a
 * reference id and an activation. joinCustomers gets an aggregate holding the new customer and the
 * ids of the customers to join. The tests check by query that the old customers go away and that
 * shared references and activations end up once on the new customer. Refused joins must return
 * their codes and keep the old customers.
 */
using System.Collections.Generic;
using CaltaLia.NET;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Impl;
using Xunit;

namespace AS6.Tests
{
    // The admin application joins customers (their reference ids and activations) onto one new customer
    [Collection("ASConfiguration")]
    public class CustomerJoinTests
    {
        private static string cs;

        private static long Count(string sql)
        {
            // Reads the value aliased n on the current test database.
            return SWUtilMySql.getLongByQuery(cs, sql, "n", -1);
        }

        // two customers with the reference ids R1,R2 and R2,R3, both on activation 1, the second also on activation 2
        private static void TwoCustomers(string database)
        {
            // R2 and activation 1 belong to both customers; the join test expects each of them
            // once on the new customer.
            cs = TestConfig.NewDatabase(database);
            TestDb.Exec(cs, @"insert into tblWASActivation (idWASActivation, Projectname) values (1, 'SampleProject'), (2, 'SampleProject');
insert into tblCustomerInfo (idCustomerInfo, CompanyName) values (1, 'ACME'), (2, 'ACME Ltd');
insert into tblCustomerInfoReferenceId (idxCustomerInfo, ReferenceId) values (1, 'R1'), (1, 'R2'), (2, 'R2'), (2, 'R3');
insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) values (1, 1), (2, 1), (2, 2);");
        }

        private static ASCustomerInfoAggregate NewCustomer(string companyName)
        {
            ASCustomerInfoAggregate cis = new ASCustomerInfoAggregate();
            cis.Add(new ASCustomerInfo { CompanyName = companyName });
            return cis;
        }

        [Fact]
        public void JoinCustomersMovesReferencesAndActivationsOntoTheNewCustomerOnce()
        {
            TwoCustomers("as6_ib_join");

            // Return code 0 for the join of customers 1 and 2.
            Assert.Equal(0, CustomerHandling.joinCustomers(NewCustomer("ACME Group"), new List<int> { 1, 2 }));
            long id = Count("select idCustomerInfo as n from tblCustomerInfo where CompanyName = 'ACME Group'");
            // Only the new customer remains.
            Assert.Equal(1L, Count("select count(*) as n from tblCustomerInfo"));
            // R2, held by both customers, appears once.
            Assert.Equal("R1,R2,R3", SWUtilMySql.getStringByQuery(cs, "select group_concat(ReferenceId order by ReferenceId) as r from tblCustomerInfoReferenceId where idxCustomerInfo = " + id, "r", ""));
            Assert.Equal("1,2", SWUtilMySql.getStringByQuery(cs, "select group_concat(idxWASActivation order by idxWASActivation) as r from tblCustomerInfoWASActivation where idxCustomerInfo = " + id, "r", ""));
        }

        [Fact]
        public void JoinNeedsExactlyOneStorableCustomerAndTheTestCallSkipsWhatIsNoId()
        {
            TwoCustomers("as6_ib_join_refused");
            ASCustomerInfoAggregate two = NewCustomer("A");
            two.Add(new ASCustomerInfo { CompanyName = "B" });
            // An aggregate with two customers is refused with 4106.
            Assert.Equal(4106, CustomerHandling.joinCustomers(two, new List<int> { 1, 2 }));
            // A 300-character company name is refused with 4105.
            Assert.Equal(4105, CustomerHandling.joinCustomers(NewCustomer(new string('X', 300)), new List<int> { 1, 2 }));
            // Neither refused call removed a customer.
            Assert.Equal(2L, Count("select count(*) as n from tblCustomerInfo"));

            // In the string form x and 0 are skipped and only customer 1 is joined, onto a new
            // customer whose name starts with MyCompany and which gets R1 and R2.
            Assert.Equal("0", CustomerHandling.testJoinCustomers("x,1,0"));
            Assert.Equal("R1,R2", SWUtilMySql.getStringByQuery(cs, "select group_concat(ReferenceId order by ReferenceId) as r from tblCustomerInfoReferenceId r join tblCustomerInfo c on c.idCustomerInfo = r.idxCustomerInfo where c.CompanyName like 'MyCompany%'", "r", ""));
            // Customer 2 is the only ACME customer left.
            Assert.Equal("2", SWUtilMySql.getStringByQuery(cs, "select group_concat(idCustomerInfo) as r from tblCustomerInfo where CompanyName like 'ACME%'", "r", ""));
        }
    }
}
