namespace RelojChecador.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;

    /// <summary>
    /// Keeps the database at the model by automatic migration. The explicit migrations in this
    /// folder were made against a history that is not here, so MigrationsNamespace names a
    /// namespace that holds none and they are not applied.
    /// </summary>
    internal sealed class Configuration : DbMigrationsConfiguration<AppContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            AutomaticMigrationDataLossAllowed = false;
            MigrationsNamespace = "RelojChecador.DataAccess.Migrations.Automatic";
        }
    }
}
