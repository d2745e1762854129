/*
 * Entity Framework Core context over a SQLite file in the user's application-data folder, with one
 * DbSet per persisted model type. When the file does not exist yet, the constructor creates the
 * folder and the schema, then seeds default rows through DBFill. DBFill opens a second context of
 * its own to do the seeding.
 */
using System;
using System.IO;
using AldeNia.WPFPallete.Model;
using AldeNia.WPFPallete.Model.GeTRaModel;
using Microsoft.EntityFrameworkCore;

namespace AldeNia.WPFPallete.Data
{
    public class ApplicationContext : DbContext
    {

        public DbSet<UserCommand> UserCommandsSet { get; set; }
        public DbSet<ZenteLixAppCommandsClass> ZenteLixAppCommandsSet { get; set; }
        public DbSet<BlockToHide> BlockToHideSet { get; set; }
        public DbSet<BuildDescriptions> BuildDescriptionsSet { get; set; }
        public DbSet<BuildingSpecifications> BuildingSpecificationsSet { get; set; }
        public DbSet<BuildNumbers> BuildNumbersSet { get; set; }
        public DbSet<CasePoly> CasePolysSet { get; set; }
        public DbSet<CaseSpec> CaseSpecSet { get; set; }
        public DbSet<InvisibleLayer> InvisibleLayerSet { get; set; }
        public DbSet<Mark> MarkSet { get; set; }
        public DbSet<Point> PointSet { get; set; }
        public DbSet<UHI> UHISet { get; set; }
        public DbSet<CadColor> CadColorsSet { get; set; }

        public ApplicationContext()
        {
            // Sets up the SQLitePCL native provider before the context opens any SQLite
            // connection.
            SQLitePCL.Batteries_V2.Init();

            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            FileInfo dataBaseFile = new FileInfo(appData + "\\ZenteLixApp\\DB\\ZenteLixAppDB.db");
            // DBFill.DBFilling builds a nested context that reaches this check after EnsureCreated
            // has written the file, so that context skips seeding and the call does not recurse.
            if (!dataBaseFile.Exists)
            {
                Directory.CreateDirectory(appData + "\\ZenteLixApp\\DB");
                Database.EnsureCreated();
                DBFill.DBFilling();
            }

        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Must match the path the constructor checks; otherwise the schema would be created in
            // one file while the existence check keeps looking at another.
            var dataBaseFilePath = appData + "\\ZenteLixApp\\DB\\ZenteLixAppDB.db";
            optionsBuilder.UseSqlite("Filename=" + dataBaseFilePath);
        }
    }
}
