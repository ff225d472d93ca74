/*
 * Generic base that ties one repository type to one entity type. It forwards Save, Delete and
 * LoadAll to the repository's generic methods with TEntity filled in, passing the optional
 * transaction through. Save and Delete are virtual, so derived services can wrap them.
 */
using System.Collections.Generic;
using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using PelteLin.NET.Dapper.Domain.Entities;

namespace PelteLin.NET.Dapper.Domain.Services
{
    /// <summary>
    /// Base of the entity services: saves, deletes and loads the entities of one repository.
    /// </summary>
    public abstract class EntityService<TRepository, TEntity>
        where TRepository : Repository
        where TEntity : Entity, new()
    {
        private readonly TRepository _repository;

        protected EntityService(TRepository repository)
        {
            _repository = repository;
        }

        protected TRepository Repository
        {
            get { return _repository; }
        }

        /// <summary>
        /// Like Delete, this returns false instead of throwing when the repository fails.
        /// </summary>
        public virtual bool Save(TEntity entity, IDbTransaction trans = null)
        {
            return Repository.Save<TEntity>(entity, trans);
        }

        public virtual bool Delete(TEntity entity, IDbTransaction trans = null)
        {
            return Repository.Delete<TEntity>(entity, trans);
        }

        public IEnumerable<TEntity> LoadAll(IDbTransaction trans = null)
        {
            return Repository.LoadAll<TEntity>(trans);
        }
    }
}
