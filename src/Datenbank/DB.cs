using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using SQLite;
using CaltaRo.Models;
using CaltaRo.Services;

namespace CaltaRo.Datenbank
{
    /// <summary>
    /// Each instance opens its own connection to the same file, but mSperre is static, so the
    /// methods that lock also exclude each other across instances.
    /// </summary>
    internal class DB
    {
        /// <summary>
        /// Prefix put in front of every log tag this class writes, for example msLog + "GetNFC".
        /// </summary>
        private const string msLog = "dp.";
        /// <summary>
        /// Opened once in the constructor and never reassigned; dbConnection hands it out directly.
        /// </summary>
        private SQLiteConnection db;
        /// <summary>
        /// Static lock object; it is taken by the insert and replace methods and by the collection
        /// getters, while the single-row getters, SqlDirekt and Erstellen run without it.
        /// </summary>
        private static readonly object mSperre = new object();

        public DB()
        {
            // The folder is based on the platform's local application data directory and is stored
            // globally before the directory check, so the global is set even if directory creation
            // throws afterwards.
            string sPath = System.IO.Path.Combine(  Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "" );
            Deklarationen.gsApplicationFolderPath = sPath;

            // SQLite cannot create the database file inside a folder that does not exist, so the
            // folder is created first.
            if (!System.IO.Directory.Exists(sPath))
            {
                System.IO.Directory.CreateDirectory(sPath);
            }
            string dbPath = System.IO.Path.Combine(sPath, "dbgarrario.db3");
            // storeDateTimeAsTicks makes DateTime columns hold integer ticks, which is why the
            // queries below bind DateTime.Ticks values and the migration for version 112
            // concatenates dMaxDate.Ticks into its SQL.
            db = new SQLiteConnection(dbPath, storeDateTimeAsTicks: true);
        }

        /// <summary>
        /// GetTableInfo returns one entry per column of the table and an empty list when the table
        /// is missing, so a count above zero means it exists; any exception also yields false, so a
        /// caller cannot tell a missing table from an unreadable one.
        /// </summary>
        public Boolean IsTableExists(string tableName)
        {
            try
            {
                if (db.GetTableInfo(tableName).Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs in two phases: it first creates all tables when the marker table is missing, and
        /// then applies each migration block whose threshold is at or above the stored schema
        /// version. It returns true only when no CREATE reported changed rows and no exception
        /// escaped to the outer catch; column additions that fail inside SpalteAnlegen are logged
        /// there and do not affect the result.
        /// </summary>
        public bool Erstellen()
        {
            bool success = true;
            try
            {
                // Only Neg_ZtI_Zeit_Soll is checked. A database that has it skips every CREATE
                // below, and one that lacks it runs all of them, so if any statement throws
                // because its table already exists, the outer catch returns false before the
                // migrations run.
                if (!IsTableExists("Neg_ZtI_Zeit_Soll"))
                { 

                    // BenutzerEinstellungen tablle erstellen
                    if (db.Execute(DB_Tabellen.sSelCreate_Ben_Einst()) != 0)
                    {
                        // Execute returns the number of changed rows; a nonzero value marks
                        // failure, yet the remaining CREATE statements still run.
                        success = false;
                    }

                    // Mitarbeiterliste
                    if (db.Execute(DB_Tabellen.sSelCreateVar_Pst()) != 0)
                    {
                        success = false;
                    }

                    // Kostenstelle
                    if (db.Execute(DB_Tabellen.sSelCreate_obk_kst()) != 0)
                    {
                        success = false;
                    }


                    // Zeiterfassung
                    if (db.Execute(DB_Tabellen.sSelCreate_Neg_Leistung_Loa()) != 0)
                    {
                        success = false;
                    }

                    // Zeiterfassung soll
                    if (db.Execute(DB_Tabellen.sSelCreate_Neg_ZErf_Imp()) != 0)
                    {
                        success = false;
                    }

                    // NFC Tags
                    if (db.Execute(DB_Tabellen.sSelCreate_mob_nfc()) != 0)
                    {
                        success = false;
                    }

                    // Anlagen Tags
                    if (db.Execute(DB_Tabellen.sSelCreateDokum()) != 0)
                    {
                        success = false;
                    }

                    if (db.Execute(DB_Tabellen.sSelCreateKst_Rev()) != 0)
                    {
                        success = false;
                    }

                    if (db.Execute(DB_Tabellen.sSelCreate_sys_message()) != 0)
                    {
                        success = false;
                    }

                    if (db.Execute(DB_Tabellen.sSelCreate_sys_err()) != 0)
                    {
                        success = false;
                    }

                    // The marker table is created near the end, so a run interrupted before this
                    // statement leaves it missing and the next Erstellen runs every CREATE again.
                    if (db.Execute(DB_Tabellen.sSelCreate_Neg_ZtI_Zeit_Soll()) != 0)
                    {
                        success = false;
                    }

                    if (db.Execute(DB_Tabellen.sSelCreateKst_Pnr()) != 0)
                    {
                        success = false;
                    }
                    if (db.Execute(DB_Tabellen.sSelCreate_sys_message_anlage()) != 0)
                    {
                        success = false;
                    }
                }

                // A new file reports version 0 and is stamped 101 here, so the version read next
                // is 101. For such a file the <=100 block is skipped and every later block runs,
                // with SpalteAnlegen skipping columns that the CREATE statements already made.
                if (GetDatabaseVersion() < 101)
                {
                    SetDatabaseToVersion(101);
                }

                // The version is read once and every block compares against this snapshot, not
                // against what earlier blocks wrote. A database at 110 therefore runs every block
                // from <=110 through <=133 in one call and ends at 134; if an exception escapes,
                // user_version keeps the last value written and the next call resumes there.
                int version = GetDatabaseVersion();

                if (version <= 100)
                {
                    // Spalte bcd_nfc anlegen falls nicht vorhanden
                    SpalteAnlegen("Ben_Einst", "bcd_nfc", Datentyp.Datentyp_Char, 1, false, "F");
                    SetDatabaseToVersion(101);
                }
                // This block and the <=104, <=105 and <=106 blocks write a version equal to their
                // own threshold, so they match again on a later call if a following step threw;
                // the existence check in SpalteAnlegen then skips the columns already added.
                if (version <= 102)
                {
                    // Spalte rev anlegen falls nicht vorhanden
                    SpalteAnlegen("Neg_ZErf_Imp", "rev", Datentyp.Datentyp_VarChar, 50, true, "");
                    SetDatabaseToVersion(102);
                }
                if (version < 103)
                {
                    // Spalte latitude_ende anlegen falls nicht vorhanden
                    SpalteAnlegen("Neg_ZErf_Imp", "latitude_ende", Datentyp.Datentyp_Float, 0, true, "");
                    SpalteAnlegen("Neg_ZErf_Imp", "longitude_ende", Datentyp.Datentyp_Float, 0, true, "");
                    SetDatabaseToVersion(103);
                }
                if (version <= 104)
                {
                    // Spalte bcd_gps anlegen falls nicht vorhanden
                    SpalteAnlegen("Ben_Einst", "bcd_gps", Datentyp.Datentyp_Char, 1, false, "F");
                    SetDatabaseToVersion(104);
                }
                if (version <= 105)
                {
                    // Spalte bcd_kstmodus anlegen falls nicht vorhanden
                    SpalteAnlegen("Ben_Einst", "bcd_kstmodus", Datentyp.Datentyp_Char, 1, false, "F");
                    SetDatabaseToVersion(105);
                }
                if (version <= 106)
                {
                    // Spalte bcd_kstmodus_kst anlegen falls nicht vorhanden
                    SpalteAnlegen("Ben_Einst", "bcd_kstmodus_kst", Datentyp.Datentyp_VarChar, 10, true, "");
                    SetDatabaseToVersion(106);
                }
                if (version <= 107)
                {
                    // Clears kst_gelesen_am on every Ben_Einst row. An exception here is not
                    // caught locally, so it ends the run through the outer catch before version
                    // 108 is written.
                    db.Execute(" Update  Ben_Einst set kst_gelesen_am = ''  ");
                    SetDatabaseToVersion(108);
                }
                if (version <= 108)
                {
                    // Spalte bcd_form_start anlegen falls nicht vorhanden
                    SpalteAnlegen("Ben_Einst", "bcd_form_start", Datentyp.Datentyp_Int, 0, true, "0");
                    SetDatabaseToVersion(109);
                }
                if (version <= 109)
                {
                    // Spalte token anlegen falls nicht vorhanden
                    SpalteAnlegen("Ben_Einst", "token", Datentyp.Datentyp_VarChar, 500, true, "");
                    SetDatabaseToVersion(110);
                }
                if (version <= 110)
                {
                    // Spalte zeit_beenden_auto anlegen falls nicht vorhanden
                    SpalteAnlegen("Ben_Einst", "zeit_beenden_auto", Datentyp.Datentyp_Int, 0, true, "0");
                    SetDatabaseToVersion(111);
                }
                if (version <= 111)
                {
                    // Spalte grund anlegen falls nicht vorhanden
                    SpalteAnlegen("Neg_ZErf_Imp", "grund", Datentyp.Datentyp_VarChar, 500, true, "");
                    SetDatabaseToVersion(112);
                    // The update has its own try, so a failure is only logged and the migration
                    // goes on; version 112 is already stored, so the update is not tried again.
                    try
                    {
                        // Cutoff 16 hours before base_.DatumEuropa(): an open entry created 20
                        // hours before that moment is closed by the update, one created 10 hours
                        // before is left open.
                        DateTime dMaxDate = base_.DatumEuropa().AddHours(-16);
                        // Rows with symbol 'K' are left alone; every other row with an empty or
                        // null ende created before the cutoff gets ende set to its beginn.
                        db.Execute("Update Neg_ZErf_Imp set ende = beginn WHERE " +
                                   " symbol <> 'K' AND ( ende = '' or ende is null)  " +
                                        " AND angelegt_am  < " + dMaxDate.Ticks);
                    }
                    catch (Exception ex)
                    {
                        base_.LogError(msLog + "Update Neg_ZErf_Imp set ende = beginn", ex.Message);
                    }

                }
                if (version <= 112)
                {
                    // Spalte Pausen anlegen falls nicht vorhanden
                    SpalteAnlegen("Neg_ZErf_Imp", "pause1", Datentyp.Datentyp_Float, 0, true, "");
                    SpalteAnlegen("Neg_ZErf_Imp", "pause_beginn1", Datentyp.Datentyp_DateTime, 0, true, "");
                    SpalteAnlegen("Neg_ZErf_Imp", "pause2", Datentyp.Datentyp_Float, 0, true, "");
                    SpalteAnlegen("Neg_ZErf_Imp", "pause_beginn2", Datentyp.Datentyp_DateTime, 0, true, "");
                    SpalteAnlegen("Neg_ZErf_Imp", "pause3", Datentyp.Datentyp_Float, 0, true, "");
                    SpalteAnlegen("Neg_ZErf_Imp", "pause_beginn3", Datentyp.Datentyp_DateTime, 0, true, "");
                    SpalteAnlegen("Neg_ZErf_Imp", "pause4", Datentyp.Datentyp_Float, 0, true, "");
                    SpalteAnlegen("Neg_ZErf_Imp", "pause_beginn4", Datentyp.Datentyp_DateTime, 0, true, "");
                    SpalteAnlegen("Neg_ZErf_Imp", "pause5", Datentyp.Datentyp_Float, 0, true, "");
                    SpalteAnlegen("Neg_ZErf_Imp", "pause_beginn5", Datentyp.Datentyp_DateTime, 0, true, "");
                    SetDatabaseToVersion(113);
                }
                if (version <= 113)
                {
                    // Nullable DateTime columns without a default; existing messages read NULL for
                    // both.
                    SpalteAnlegen("sys_message", "Datum_Von", Datentyp.Datentyp_DateTime, 0, true, "");
                    SpalteAnlegen("sys_message", "Datum_Bis", Datentyp.Datentyp_DateTime, 0, true, "");
                    SetDatabaseToVersion(114);
                }

                if (version <= 114)
                {
                    // This NOT NULL column passes "F". SQLite refuses to add a NOT NULL column
                    // with a NULL default to a table, so a NOT NULL call needs a non-empty
                    // default.
                    SpalteAnlegen("Ben_Einst", "anzeige_ist", Datentyp.Datentyp_Char, 1, false, "F");
                    SetDatabaseToVersion(115);
                }

                if (version <= 115)
                {
                    // Nullable text column; "" means SpalteAnlegen writes no DEFAULT clause, so
                    // existing rows read NULL.
                    SpalteAnlegen("Neg_ZtI_Zeit_Soll", "kstbez", Datentyp.Datentyp_VarChar, 100, true, "");
                    SetDatabaseToVersion(116);
                }

                if (version <= 116)
                {
                    // Nullable and without a default, so existing rows read NULL; GetKostenstellen
                    // in Kst_Modus mode matches only rows holding 1.
                    SpalteAnlegen("obk_kst", "Kst_Modus", Datentyp.Datentyp_Int, 0, true, "");
                    SetDatabaseToVersion(117);
                }

                if (version <= 117)
                {
                    // The default comes from Deklarationen.ModulGarraRio and is quoted because the
                    // column is VarChar; SQLite gives existing Ben_Einst rows that default for the
                    // added column.
                    SpalteAnlegen("Ben_Einst", "modul", Datentyp.Datentyp_VarChar, 10, true, Deklarationen.ModulGarraRio);
                    SetDatabaseToVersion(118);
                }

                if (version <= 118)
                {
                    SpalteAnlegen("Ben_Einst", "silent_modus", Datentyp.Datentyp_Char, 1, false, "F");
                    SetDatabaseToVersion(119);
                }

                if (version <= 119)
                {
                    // Running the CREATE again adds kst_pnr to databases that were created before
                    // that table existed. On databases that already have it, the statement's own
                    // clause decides whether this errors. Any error reaches the outer catch, ends
                    // the migration run and makes Erstellen return false.
                    db.Execute(DB_Tabellen.sSelCreateKst_Pnr());
                    // The ist flag splits neg_zti_zeit_soll: getZeiterfassungSoll reads rows with
                    // ist = false and getZeiterfassung with bIstOhneSoll adds rows with ist =
                    // true.
                    SpalteAnlegen("Neg_ZtI_Zeit_Soll", "ist", Datentyp.Datentyp_Char, 1, true, "F");
                    SpalteAnlegen("Neg_ZtI_Zeit_Soll", "zeit_freigegeben", Datentyp.Datentyp_Char, 1, true, "F");
                    SpalteAnlegen("Neg_ZtI_Zeit_Soll", "grund", Datentyp.Datentyp_VarChar, 500, true, "");
                    // Links a Soll row to the guid of a Neg_ZErf_Imp row; the NOT EXISTS filter in
                    // getZeiterfassung relies on this column.
                    SpalteAnlegen("Neg_ZtI_Zeit_Soll", "guid_negzerfzeit", Datentyp.Datentyp_VarChar, 50, true, "");
                    SpalteAnlegen("Ben_Einst", "anzeige_genehmigt", Datentyp.Datentyp_Char, 1, false, "F");
                    SetDatabaseToVersion(120);
                }
                if (version <= 120)
                {
                    SpalteAnlegen("obk_kst", "GarraRio_Scan", Datentyp.Datentyp_Int, 0, true, "");
                    SetDatabaseToVersion(121);
                }
                if (version <= 121)
                {
                    SpalteAnlegen("Neg_ZErf_Imp", "zeitmanipulation", Datentyp.Datentyp_Char, 1, true, "F");
                    SetDatabaseToVersion(122);
                }
                if (version <= 122)
                {
                    SpalteAnlegen("Neg_ZErf_Imp", "jahr", Datentyp.Datentyp_Int, 0, true, "");
                    SpalteAnlegen("Neg_ZErf_Imp", "asnr", Datentyp.Datentyp_Int, 0, true, "");
                    SetDatabaseToVersion(123);
                }
                if (version <= 123)
                {
                    SpalteAnlegen("Ben_Einst", "anzeigepsw", Datentyp.Datentyp_VarChar, 50, true, "");
                    SetDatabaseToVersion(124);
                }
                // The previous block writes 124, so a database stored at 124, 125 or 126 enters
                // this block.
                if (version <= 126)
                {
                    SpalteAnlegen("Ben_Einst", "krankfoto", Datentyp.Datentyp_Char, 1, false, "F");
                    SpalteAnlegen("Ben_Einst", "krankzusatz", Datentyp.Datentyp_Char, 1, false, "F");
                    SpalteAnlegen("Ben_Einst", "urlaubzusatz", Datentyp.Datentyp_Char, 1, false, "F");
                    // Unlike the other flags added here, anzeigearbeitsplan defaults to 'T', so
                    // existing users read it as set.
                    SpalteAnlegen("Ben_Einst", "anzeigearbeitsplan", Datentyp.Datentyp_Char, 1, false, "T");
                    SpalteAnlegen("Ben_Einst", "krkgrund1", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "krkgrund2", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "krkgrund3", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "krkgrund4", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "krkgrund5", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "krkgrund6", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "krkgrund7", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "krkgrund8", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "krkgrund9", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "krkgrund10", Datentyp.Datentyp_VarChar, 255, true, "");
                    SetDatabaseToVersion(127);
                }
                if (version <= 127)
                {
                    SpalteAnlegen("Ben_Einst", "monatszurueckarbeitsplan", Datentyp.Datentyp_Int, 0, true, "");
                    SpalteAnlegen("Ben_Einst", "monatssummearbeitsplan", Datentyp.Datentyp_Char, 1, true, "F");
                    SetDatabaseToVersion(128);
                }
                if (version <= 128)
                {
                    SpalteAnlegen("Neg_ZErf_Imp", "qr_code", Datentyp.Datentyp_Char, 1, false, "F");
                    SetDatabaseToVersion(129);
                }
                if (version <= 129)
                {
                    SpalteAnlegen("Neg_ZErf_Imp", "bemerkung", Datentyp.Datentyp_VarChar, 500, true, "");
                    SetDatabaseToVersion(130);
                }
                if (version <= 130)
                {
                    SpalteAnlegen("Ben_Einst", "urlgrund1", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "urlgrund2", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "urlgrund3", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "urlgrund4", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "urlgrund5", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "urlgrund6", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "urlgrund7", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "urlgrund8", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "urlgrund9", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "urlgrund10", Datentyp.Datentyp_VarChar, 255, true, "");
                    SpalteAnlegen("Ben_Einst", "nachricht_namean", Datentyp.Datentyp_VarChar, 255, true, "");
                    SetDatabaseToVersion(131);
                }
                if (version <= 131)
                {
                    // Spalten für sys_message  
                    SpalteAnlegen("sys_message", "Von_Benutzer", Datentyp.Datentyp_VarChar, 50, true, "");
                    SpalteAnlegen("sys_message", "Von_Fa", Datentyp.Datentyp_VarChar, 50, true, "");
                    SpalteAnlegen("sys_message", "Von_Pnr", Datentyp.Datentyp_Int, 0, true, "");
                    SpalteAnlegen("sys_message", "guid_von_msg", Datentyp.Datentyp_VarChar, 50, true, "");
                    SpalteAnlegen("sys_message", "Von_Name", Datentyp.Datentyp_VarChar, 500, true, "");
                    SpalteAnlegen("sys_message", "An_Name", Datentyp.Datentyp_VarChar, 500, true, "");

                    // Running this CREATE again adds sys_message_anlage to databases that lack it;
                    // if it throws, version 132 is not written and the next call repeats this
                    // whole block.
                    db.Execute(DB_Tabellen.sSelCreate_sys_message_anlage());
                    SetDatabaseToVersion(132);
                }

                if (version <= 132)
                {
                    SpalteAnlegen("Neg_ZErf_Imp", "qrcode_beginn", Datentyp.Datentyp_VarChar, 50, true, "");
                    SpalteAnlegen("Neg_ZErf_Imp", "qrcode_ende", Datentyp.Datentyp_VarChar, 50, true, "");
                    SetDatabaseToVersion(133);
                }

                if (version <= 133)
                {
                    // Nullable Float without a default, so existing users read NULL until a value
                    // is saved.
                    SpalteAnlegen("Ben_Einst", "foto_zoom", Datentyp.Datentyp_Float, 0, true, "");
                    SetDatabaseToVersion(134);
                }

            }
            catch (Exception ex)
            {
                // Any exception that escapes a step lands here; later blocks in this run are
                // skipped and the schema version stays at the last value written.
                base_.LogError(msLog + "Erstellen", ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// user_version is a single integer kept in the database file header; the int is formatted
        /// into the SQL text, so only digits and a leading minus can appear there.
        /// </summary>
        private void SetDatabaseToVersion(int version)
        {
            db.Execute($"PRAGMA user_version = {version}");
        }

        /// <summary>
        /// user_version is 0 in a newly created file, which is what sends a fresh database into the
        /// 101 stamp in Erstellen.
        /// </summary>
        int GetDatabaseVersion()
        {
            return db.ExecuteScalar<int>("PRAGMA user_version");
        }

        /// <summary>
        /// Each member maps to one SQL type word in SpalteAnlegen; SQLite derives column affinity
        /// from that word, so VarChar and char give TEXT, Float gives REAL, int gives INTEGER, and
        /// DateTime, Decimal and image give NUMERIC.
        /// </summary>
        private enum Datentyp
        {
            Datentyp_Char = 0,
            Datentyp_VarChar = 1,
            Datentyp_Float = 2,
            Datentyp_DateTime = 3,
            Datentyp_Int = 4,
            Datentyp_SmallInt = 5,
            Datentyp_TinyInt = 6,
            Datentyp_Text = 7,
            Datentyp_Image = 8,
            Datentyp_Decimal = 9
        }

        /// <summary>
        /// Adds a column only when SpalteVorhanden cannot select it, which lets Erstellen call it
        /// again on every run. Example: ("Ben_Einst", "bcd_nfc", Char, 1, false, "F") builds "
        /// ALTER TABLE Ben_Einst ADD COLUMN bcd_nfc char (1) NOT NULL DEFAULT 'F' " up to spacing.
        /// </summary>
        private void SpalteAnlegen(string sTabelle, string sSpalte, Datentyp eDatenTyp, int iLänge, bool bNullZulassen, string sDefaultValue)
        {
            try
            {
                System.Text.StringBuilder sSql = new System.Text.StringBuilder("");
                if (!SpalteVorhanden(sTabelle, sSpalte))
                {
                    // Table and column names are written into the SQL as given, so they must be
                    // plain identifiers that need no quoting.
                    sSql.Append(" ALTER TABLE " + sTabelle + " ADD COLUMN " + sSpalte);
                    switch (eDatenTyp)
                    {
                        case Datentyp.Datentyp_Char:
                            // iLänge is used only for Char and VarChar and ignored for the other
                            // types; SQLite keeps the length as part of the declared type and does
                            // not enforce it.
                            sSql.Append(" char (" + iLänge + ")");
                            break;
                        case Datentyp.Datentyp_VarChar:
                            sSql.Append("  VarChar (" + iLänge + ") ");
                            break;
                        case Datentyp.Datentyp_Float:
                            sSql.Append("  Float ");
                            break;
                        case Datentyp.Datentyp_DateTime:
                            sSql.Append("  DateTime ");
                            break;

                        case Datentyp.Datentyp_Int:
                            sSql.Append("  int ");
                            break;
                        case Datentyp.Datentyp_SmallInt:
                            sSql.Append("  smallint ");
                            break;

                        case Datentyp.Datentyp_Text:
                            sSql.Append("  text ");
                            break;
                        case Datentyp.Datentyp_TinyInt:
                            sSql.Append("  tinyint ");
                            break;

                        case Datentyp.Datentyp_Image:
                            sSql.Append("  image ");
                            break;
                        case Datentyp.Datentyp_Decimal:
                            sSql.Append("  Decimal ");
                            break;
                    }
                    // With bNullZulassen false the caller must also give a non-empty default,
                    // since SQLite rejects adding a NOT NULL column to a table without a non-null
                    // default.
                    if (bNullZulassen)
                    {
                        sSql.Append(" NULL ");
                    }
                    else
                    {
                        sSql.Append(" NOT NULL ");
                    }

                    // An empty default writes no DEFAULT clause. Char, VarChar and Text defaults
                    // are wrapped in single quotes, and the other types get the value as written,
                    // so "0" for an Int becomes DEFAULT 0.
                    if (sDefaultValue.Length > 0)
                    {
                        if (eDatenTyp == Datentyp.Datentyp_Char || eDatenTyp == Datentyp.Datentyp_VarChar || eDatenTyp == Datentyp.Datentyp_Text)
                        {
                            sSql.Append("  DEFAULT '" + sDefaultValue + "' ");
                        }
                        else
                        {
                            sSql.Append("  DEFAULT  " + sDefaultValue + "  ");
                        }
                    }
                    db.Execute(sSql.ToString());
                }
            }
            catch (Exception ex)
            {
                // The error is only logged, so Erstellen goes on and still writes the next
                // version; a column that failed here is not tried again on later runs.
                base_.LogError(msLog + "SpalteAnlegen", ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when the statement changed at least one row, so DDL, SELECTs and
        /// updates that match nothing all give false. Exceptions also give false without being
        /// logged, and no lock is taken.
        /// </summary>
        public bool SqlDirekt(string sql)
        {
            bool ret = false;
            try
            {
                ret = db.Execute(sql) > 0;
            }
            catch (Exception Ex)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// WHERE 1=0 returns no rows, but SQLite still has to compile the statement, so an unknown
        /// column or table raises an error and the method returns false. For a missing table the
        /// ALTER in SpalteAnlegen then fails as well and is logged.
        /// </summary>
        private bool SpalteVorhanden(string sTabelle, string sSpalte)
        {
            bool bRetSpalte = true;
            try
            {
                db.Execute(" SELECT " + sSpalte + " FROM " + sTabelle + " WHERE 1=0");
            }
            catch (Exception ex)
            {
                bRetSpalte = false;
            }

            return bRetSpalte;
        }





        /// <summary>
        /// Calls made through this connection do not take mSperre.
        /// </summary>
        public SQLiteConnection dbConnection
        {
            get { return db; }
        }

        /// <summary>
        /// Each item is written by its own InsertOrReplace under one lock. An exception stops the
        /// loop at that item, and the items before it stay written. The log tag is the same as in
        /// InsertOrReplaceOne.
        /// </summary>
        public void InsertOrReplace(System.Collections.IEnumerable obj)
        {
            try
            {
                lock (mSperre)
                {
                    foreach (var lineValue in obj)
                    {
                        db.InsertOrReplace(lineValue);
                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "InsertOrReplace2", ex.Message);
            }
        }

        /// <summary>
        /// Writes one object by its primary key under the lock; errors are logged and the caller
        /// gets no result.
        /// </summary>
        public void InsertOrReplaceOne(Object obj)
        {
            try
            {
                lock (mSperre)
                {
                    db.InsertOrReplace(obj);
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "InsertOrReplace2", ex.Message);
            }
        }



        /// <summary>
        /// Returns unlocked cost centres of the given fa, and with KstModus only those whose
        /// Kst_Modus is 1; rows with a NULL Kst_Modus are left out in that mode. Errors leave the
        /// collection empty.
        /// </summary>
        public ObservableCollection<Kostenstelle> GetKostenstellen(string fa, bool KstModus)
        {
            ObservableCollection<Kostenstelle> kollkost = new ObservableCollection<Kostenstelle>();
            try
            {
                lock (mSperre)
                {
                    StringBuilder sSql = new StringBuilder(" SELECT * FROM obk_kst WHERE Gesperrt = False  AND fa=?");
                    if (KstModus)
                    {
                        sSql.Append(" AND  (Kst_Modus = 1) ");
                    }

                    foreach (var obj in db.Query<Models.Kostenstelle>(sSql.ToString(), fa))
                    {
                        kollkost.Add(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "GetKostenstellen", ex.Message);
            }
            return kollkost;
        }

        /// <summary>
        /// Filters only on fa and Gesperrt; the KstModus argument plays no part in the SQL.
        /// </summary>
        public ObservableCollection<Arbeitnehmer> getArbeitnehmer(string fa, bool KstModus)
        {
            ObservableCollection<Arbeitnehmer> kollarbeitnehmer = new ObservableCollection<Arbeitnehmer>();
            try
            {
                lock (mSperre)
                {
                    StringBuilder sSql = new StringBuilder(" SELECT * FROM var_pst WHERE Gesperrt = False  AND fa=?");

                    foreach (var obj in db.Query<Models.Arbeitnehmer>(sSql.ToString(), fa))
                    {
                        kollarbeitnehmer.Add(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "getArbeitnehmer", ex.Message);
            }
            return kollarbeitnehmer;
        }

        /// <summary>
        /// Never returns null. With no match or an error it returns a blank Arbeitnehmer, and with
        /// several matches the loop keeps the last row. pnr is pasted into the SQL, so it must be
        /// numeric text; an empty pnr makes the statement invalid, and the error is logged.
        /// </summary>
        public Arbeitnehmer getArbeitnehmer(string fa, string pnr)
        {
            Arbeitnehmer arbeitnehmer = new Arbeitnehmer();
            try
            {
                lock (mSperre)
                {
                    StringBuilder sSql = new StringBuilder(" SELECT * FROM var_pst WHERE Gesperrt = False  AND fa=? AND pnr = " + pnr + " ");

                    foreach (var obj in db.Query<Models.Arbeitnehmer>(sSql.ToString(), fa))
                    {
                        arbeitnehmer = obj;
                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "getArbeitnehmer", ex.Message);
            }
            return arbeitnehmer;
        }

        /// <summary>
        /// Returns the first matching cost centre, or null when none matches or the query fails; no
        /// lock is taken.
        /// </summary>
        public Kostenstelle GetKostenstelle(string fa, long kst)
        {
            Kostenstelle kostenstelle = null;
            try
            {
                String sSql = " SELECT * from obk_kst WHERE fa = ? AND kst = " + kst + " ";
                kostenstelle = db.Query<Models.Kostenstelle>(sSql, fa).FirstOrDefault();
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "GetKostenstelle", ex.Message);
            }
            return kostenstelle;
        }

        /// <summary>
        /// kst and pnr are formatted into the SQL and only fa is bound; the result is the first
        /// matching kst_pnr row, or null when none matches or the query fails.
        /// </summary>
        public KostenstelleArbetnehmer getKostenstelleArbeitnehmer(String fa, long kst, double pnr)
        {
            KostenstelleArbetnehmer kostenstelle = null;
            try
            {
                String sSql = " SELECT * from kst_pnr WHERE fa = ? AND kst = " + kst + " AND pnr = " + pnr + " ";
                kostenstelle = db.Query<Models.KostenstelleArbetnehmer>(sSql, fa).FirstOrDefault();
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "GetKostenstelleArbeitnehmer", ex.Message);
            }
            return kostenstelle;
        }

        /// <summary>
        /// With no f1 filter the newest login across all users wins, and with an empty table or an
        /// error the result is null.
        /// </summary>
        public BenutzerEinstellungen GetBenutzer(string f1)
        {
            BenutzerEinstellungen ret = null;
            try
            {
                String sSql = " SELECT * from Ben_Einst  ";
                List<object> args = new List<object>();
                // A null or empty f1 adds no WHERE clause and no bound argument, so the query runs
                // with an empty argument array.
                if (f1 != null && f1.Length > 0)
                {
                    sSql = sSql + "where f1=? ";
                    args.Add(f1);
                }
                sSql = sSql + " ORDER BY  datetime(anmeldungerfolgreich_datum ) desc";
                ret = (from b in db.Query<Models.BenutzerEinstellungen>(sSql, args.ToArray()) select b).FirstOrDefault();
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "GetBenutzer", ex.Message);
            }
            return ret;
        }
        /// <summary>
        /// Returns the attachment rows of one fa and pnr with the chosen sync state, newest
        /// angelegt_am first.
        /// </summary>
        public ObservableCollection<Anlage> GetAnlage(string fa, string pnr, Boolean NochNichtSync, bool NurEine)
        {
            ObservableCollection<Anlage> publist = new ObservableCollection<Anlage>();
            try
            {
                lock (mSperre)
                {
                    // An empty pnr is replaced by 0, so the SQL stays valid and matches rows whose
                    // pnr is 0.
                    StringBuilder sSql = new StringBuilder(" SELECT * FROM cr_kontakte_dokum WHERE fa=? and pnr= " + (pnr.Length > 0 ? pnr : "0"));
                    // sync is compared as the text 'T' or 'F'; NochNichtSync true selects rows
                    // holding 'T'.
                    sSql.Append(" AND sync = '" + (NochNichtSync ? "T" : "F") + "' ");

                    sSql.Append(" ORDER BY angelegt_am desc ");
                    foreach (var oCR_kontakte_dokum in db.Query<Models.Anlage>(sSql.ToString(), fa))
                    {
                        publist.Add(oCR_kontakte_dokum);
                        // With NurEine only the first row of the descending order, the newest, is
                        // kept, although the query has already read every matching row.
                        if (NurEine)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "GetAnlage", ex.Message);
            }
            return publist;
        }

        /// <summary>
        /// Same fa, pnr and sync filter as GetAnlage but with no ORDER BY, so rows come in SQLite's
        /// own order; errors are logged under the GetAnlage tag.
        /// </summary>
        public ObservableCollection<NachrichtenAnlage> GetNachrichtenAnlage(string fa, string pnr, Boolean NochNichtSync)
        {
            ObservableCollection<NachrichtenAnlage> publist = new ObservableCollection<NachrichtenAnlage>();
            try
            {
                lock (mSperre)
                {
                    StringBuilder sSql = new StringBuilder(" SELECT * FROM sys_message_anlage WHERE fa=? and pnr= " + (pnr.Length > 0 ? pnr : "0"));
                    sSql.Append(" AND sync = '" + (NochNichtSync ? "T" : "F") + "' ");

                    foreach (var oNachrichtenAnlage in db.Query<Models.NachrichtenAnlage>(sSql.ToString(), fa))
                    {
                        publist.Add(oNachrichtenAnlage);

                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "GetAnlage", ex.Message);
            }
            return publist;
        }

        /// <summary>
        /// Each filter is optional: an empty nfc or a kst of 0 or less adds nothing, while the sync
        /// flag is always applied as a literal true or false.
        /// </summary>
        public ObservableCollection<NearFieldCommunication> GetNFC(string fa, string nfc, long kst, Boolean sync)
        {
            ObservableCollection<NearFieldCommunication> publist = new ObservableCollection<NearFieldCommunication>();
            try
            {
                List<object> args = new List<object>();
                StringBuilder sSql = new StringBuilder(" SELECT * from mob_nfc WHERE fa=? ");
                args.Add(fa);
                // Both sides are upper-cased; SQLite's upper() folds only ASCII letters, so the
                // match ignores case for ASCII tag texts.
                if (nfc.Length > 0)
                {
                    sSql.Append(" AND upper( nfc ) = ?  ");
                    args.Add(nfc.ToUpper());
                }
                if (kst > 0)
                {
                    sSql.Append(" AND kst = " + kst + "   ");
                }
                sSql.Append(" AND sync = " + (sync ? "true" : "false") + " ");
                foreach (var oNFC in db.Query<Models.NearFieldCommunication>(sSql.ToString(), args.ToArray()))
                {
                    publist.Add(oNFC);
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "GetNFC", ex.Message);
            }
            return publist;
        }

        /// <summary>
        /// Same filters as the list overload but without the sync condition; returns the first
        /// matching row or null.
        /// </summary>
        public NearFieldCommunication GetNFC(string fa, string nfc, long kst)
        {
            NearFieldCommunication nFieldCommunication = null;
            try
            {
                List<object> args = new List<object>();
                StringBuilder sSql = new StringBuilder(" SELECT * from mob_nfc WHERE fa=? ");
                args.Add(fa);
                if (nfc.Length > 0)
                {
                    sSql.Append(" AND upper( nfc ) = ?  ");
                    args.Add(nfc.ToUpper());
                }
                if (kst > 0)
                {
                    sSql.Append(" AND kst = " + kst + "   ");
                }
                nFieldCommunication = db.Query<Models.NearFieldCommunication>(sSql.ToString(), args.ToArray()).FirstOrDefault();
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "GetNFC", ex.Message);
            }
            return nFieldCommunication;
        }

        /// <summary>
        /// Returns an empty Anlage when no row has that guid, and null only when the query throws.
        /// </summary>
        public Anlage GetAnlage(string sGuid)
        {
            Anlage anlage = null;
            try
            {
                String sSql = " SELECT * from cr_kontakte_dokum where guid=  ?";
                anlage = db.Query<Models.Anlage>(sSql, sGuid).FirstOrDefault();
                if (anlage == null)
                {
                    anlage = new Anlage();
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "GetAnlage", ex.Message);
            }
            return anlage;
        }
        /// <summary>
        /// Every Ben_Einst row is read into a list just to count it; an exception gives 0 and is
        /// not logged.
        /// </summary>
        public long GetBenutzerEinstellungenCount()
        {
            long anzahlbenutzer = 0;
            try
            {
                String sSql = " SELECT * from  Ben_Einst";
                anzahlbenutzer = db.Query<Models.Anlage>(sSql).Count;
            }
            catch (Exception ex)
            {
            }
            return anzahlbenutzer;
        }
        /// <summary>
        /// Insert or replace by primary key under the lock; errors are logged and not reported to
        /// the caller.
        /// </summary>
        public void setAnlage(Models.Anlage anlage)
        {
            try
            {
                lock (mSperre)
                {
                    db.InsertOrReplace(anlage);
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "setAnlage", ex.Message);
            }
        }
        /// <summary>
        /// Insert or replace by primary key under the lock; errors are logged and not reported to
        /// the caller.
        /// </summary>
        public void setNFC(Models.NearFieldCommunication nfc)
        {
            try
            {
                lock (mSperre)
                {
                    db.InsertOrReplace(nfc);
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "setNFC", ex.Message);
            }
        }
        /// <summary>
        /// Insert or replace by primary key under the lock; errors are logged and not reported to
        /// the caller.
        /// </summary>
        public void setBenutzer(Models.BenutzerEinstellungen ben)
        {
            try
            {
                lock (mSperre)
                {
                    db.InsertOrReplace(ben);
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "setBenutzer", ex.Message);
            }
        }
        /// <summary>
        /// Builds one Neg_ZErf_Imp query from the filters, with fa always bound first and the date
        /// ticks second when a date is given. With bIstOhneSoll it also appends the
        /// neg_zti_zeit_soll rows whose ist is true, converted into Zeiterfassung objects. Errors
        /// are logged and leave whatever was collected so far.
        /// </summary>
        public ObservableCollection<Zeiterfassung> getZeiterfassung(string fa, long kst, string pnr, DateTime datum, Boolean NochNichtSync, string Anzeige, bool bExport, bool NochKeinEnde,
            bool bZeitFinden24 = false, bool bZeitBeendenNachx = false, bool bIstOhneSoll = false)
        {
            ObservableCollection<Zeiterfassung> kollzeit = new ObservableCollection<Zeiterfassung>();
            try
            {
                lock (mSperre)
                {
                    StringBuilder sSql = new StringBuilder(" SELECT * FROM Neg_ZErf_Imp WHERE fa=? ");
                    if (pnr.Length > 0)
                    {
                        // pnr is pasted as a number; an empty pnr adds no filter, and a kst of 0
                        // or less also adds none.
                        sSql.Append(" and pnr= " + pnr);
                    }
                    if (kst > 0)
                    {
                        sSql.Append(" AND kst= " + kst);
                    }
                    // The date condition depends on the flags: NochNichtSync gives datum <= date;
                    // otherwise bZeitFinden24 compares angelegt_am, below the date with
                    // bZeitBeendenNachx and at or above it without; and with neither flag datum
                    // must equal the date.
                    if (datum != default(DateTime))
                    {
                        if (NochNichtSync)
                        {
                            sSql.Append(" AND datum <= ? ");
                        }
                        else
                        {
                            if (bZeitFinden24)
                            {
                                if (bZeitBeendenNachx)
                                {
                                    sSql.Append(" AND angelegt_am < ?  ");
                                }
                                else
                                {
                                    sSql.Append(" AND angelegt_am >= ? ");
                                }
                            }
                            else
                            {
                                sSql.Append(" AND datum = ? ");
                            }
                        }
                    }
                    // With bExport false there is no export filter at all, so rows of both export
                    // states are returned; only true narrows to export = true.
                    if (bExport)
                    {
                        sSql.Append(" AND export = " + (bExport ? "true" : "false") + " ");
                    }
                    if (NochNichtSync)
                    {
                        sSql.Append(" AND sync = false ");
                    }
                    // null or empty Anzeige gives no symbol filter, Deklarationen.SingleModus
                    // excludes 'K' rows, and any other non-empty value keeps only 'K' rows.
                    if (Anzeige != null && Anzeige.Length > 0)
                    {
                        if (Anzeige.Equals(Deklarationen.SingleModus))
                        {
                            sSql.Append(" AND symbol <> 'K' ");
                        }
                        else
                        {
                            sSql.Append(" AND symbol = 'K' ");
                        }
                    }

                    // Selects entries that are still open, the same condition the version 112
                    // migration closed for older rows.
                    if (NochKeinEnde)
                    {
                        sSql.Append(" AND ( ende = '' or ende is null) ");
                    }

                    // Excludes entries that already have a linked Soll row through
                    // guid_negzerfzeit, because those Soll rows are appended below.
                    if (bIstOhneSoll)
                    {
                        sSql.Append(" AND NOT EXISTS ( SELECT * FROM Neg_ZtI_Zeit_Soll where Neg_ZErf_Imp.guid = Neg_ZtI_Zeit_Soll.guid_negzerfzeit  ) ");
                    }
                    sSql.Append(" ORDER BY datum desc, datetime(beginn) desc ,  pause_beginn desc ");

                    IEnumerable<Models.Zeiterfassung> query;
                    if (datum != default(DateTime))
                    {

                        // The date is rebuilt to whole seconds, so 08:15:30.750 binds the ticks of
                        // 08:15:30.000, and the datum = ? form matches only stored values with no
                        // sub-second part.
                        query = db.Query<Models.Zeiterfassung>(sSql.ToString(), fa, new DateTime(datum.Year, datum.Month, datum.Day, datum.Hour, datum.Minute, datum.Second).Ticks
                            , bExport);
                    }
                    else
                    {
                        query = db.Query<Models.Zeiterfassung>(sSql.ToString(), fa, bExport);
                    }
                    foreach (var oZeiterfassung in query)
                    {
                        kollzeit.Add(oZeiterfassung);
                    }

                    // Arbeitsplan
                    if (bIstOhneSoll)
                    {
                        // Soll rows use the same fa, pnr and kst filters, but their date filter is
                        // always equality, whatever NochNichtSync or bZeitFinden24 say.
                        StringBuilder sSqlSoll = new StringBuilder(" SELECT * FROM neg_zti_zeit_soll WHERE fa=? AND ist = true ");
                        if (pnr.Length > 0)
                        {
                            sSqlSoll.Append(" and pnr= " + pnr);
                        }
                        if (kst > 0)
                        {
                            sSqlSoll.Append(" AND kst= " + kst);
                        }
                        if (datum != default(DateTime))
                        {
                            sSqlSoll.Append(" AND datum = ? ");
                        }

                        sSqlSoll.Append(" ORDER BY datum desc, datetime(beginn) desc ,  pause_beginn desc ");

                        IEnumerable<Models.ZeiterfassungSoll> querySoll = null;
                        if (datum != default(DateTime))
                        {
                            querySoll = db.Query<Models.ZeiterfassungSoll>(sSqlSoll.ToString(), fa, new DateTime(datum.Year, datum.Month, datum.Day, datum.Hour, datum.Minute, datum.Second).Ticks);
                        }
                        else
                        {
                            querySoll = db.Query<Models.ZeiterfassungSoll>(sSqlSoll.ToString(), fa);
                        }
                        // Soll rows are added after the Ist rows, so the collection is sorted
                        // within each group, not as a whole.
                        foreach (var oZeiterfassungSoll in querySoll)
                        {
                            Zeiterfassung bw = new Zeiterfassung();
                            bw.angelegt_am = oZeiterfassungSoll.angelegt_am;
                            bw.grund = oZeiterfassungSoll.grund;
                            bw.angelegt_von = oZeiterfassungSoll.angelegt_von;
                            bw.geaendert_am = oZeiterfassungSoll.geaendert_am;
                            bw.beginn = oZeiterfassungSoll.beginn;
                            bw.datum = oZeiterfassungSoll.datum;
                            bw.dauer = oZeiterfassungSoll.dauer;
                            bw.ende = oZeiterfassungSoll.ende;
                            bw.export = oZeiterfassungSoll.export;
                            bw.fa = oZeiterfassungSoll.fa;
                            bw.fehler = oZeiterfassungSoll.fehler;
                            bw.geaendert_von = oZeiterfassungSoll.geaendert_von;
                            bw.guid = oZeiterfassungSoll.guid;
                            bw.guid_negsoi = oZeiterfassungSoll.guid_negsoi;
                            bw.korrektur = oZeiterfassungSoll.korrektur;
                            bw.kst = oZeiterfassungSoll.kst;
                            bw.menge = oZeiterfassungSoll.menge;
                            bw.pause = oZeiterfassungSoll.pause;
                            bw.pause_beginn = oZeiterfassungSoll.pause_beginn;
                            bw.pnr = oZeiterfassungSoll.pnr;
                            bw.rev = oZeiterfassungSoll.rev;
                            // Converted rows get an empty symbol and sync set to true.
                            bw.symbol = "";
                            bw.sync = true;
                            kollzeit.Add(bw);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "getZeiterfassung", ex.Message);
            }
            return kollzeit;
        }

        /// <summary>
        /// Returns undeleted messages of fa, optionally for one pnr and at or before a date. With
        /// bNochNichtSynchronisiert only the two unsent statuses remain, and the newest Datum_Von
        /// comes first.
        /// </summary>
        public ObservableCollection<Nachrichten> getNachrichten(string fa, string pnr, DateTime Datum, Boolean bNochNichtSynchronisiert)
        {
            ObservableCollection<Nachrichten> kollnachrichten = new ObservableCollection<Nachrichten>();
            try
            {
                lock (mSperre)
                {
                    StringBuilder sSql = new StringBuilder(" SELECT * FROM sys_message WHERE Geloescht='F' AND  fa=? ");
                    if (pnr.Length > 0)
                    {
                        sSql.Append(" and pnr= " + pnr);
                    }
                    // The same whole-second truncation as in getZeiterfassung is applied to the
                    // bound Datum.
                    if (Datum != default(DateTime))
                    {
                        sSql.Append(" AND Datum <= ? ");
                    }
                    if (bNochNichtSynchronisiert)
                    {
                        // The two status constants from Deklarationen are written as quoted SQL
                        // literals.
                        sSql.Append(" and (Status ='" + Deklarationen.StatusNichtGesendet + "' OR Status ='" + Deklarationen.StatusNichtGesendetMitFoto + "') ");
                    }
                    sSql.Append(" ORDER BY Datum_Von desc ");
                    IEnumerable<Models.Nachrichten> query;

                    if (Datum != default(DateTime))
                    {
                        query = db.Query<Models.Nachrichten>(sSql.ToString(), fa, new DateTime(Datum.Year, Datum.Month, Datum.Day, Datum.Hour, Datum.Minute, Datum.Second).Ticks);
                    }
                    else
                    {
                        query = db.Query<Models.Nachrichten>(sSql.ToString(), fa);
                    }
                    foreach (var oNachrichten in query)
                    {
                        kollnachrichten.Add(oNachrichten);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged under the getZeiterfassungSoll tag.
                base_.LogError(msLog + "getZeiterfassungSoll", ex.Message);
            }
            return kollnachrichten;
        }

        /// <summary>
        /// Reads planned rows, those with ist = false, with optional pnr, kst and exact-date
        /// filters; the date is truncated to whole seconds before binding.
        /// </summary>
        public ObservableCollection<ZeiterfassungSoll> getZeiterfassungSoll(string fa, long kst, string pnr, DateTime datum, string symbol)
        {
            ObservableCollection<ZeiterfassungSoll> kollzeit = new ObservableCollection<ZeiterfassungSoll>();
            try
            {
                lock (mSperre)
                {
                    StringBuilder sSql = new StringBuilder(" SELECT * FROM neg_zti_zeit_soll WHERE fa=? and ist = false ");
                    if (pnr.Length > 0)
                    {
                        sSql.Append(" and pnr= " + pnr);
                    }
                    if (kst > 0)
                    {
                        sSql.Append(" AND kst= " + kst);
                    }
                    if (datum != default(DateTime))
                    {
                        sSql.Append(" AND datum = ? ");
                    }
                    // Only "U" narrows the symbol, and any other value returns all symbols; a null
                    // symbol throws, which is caught and leaves the collection empty.
                    if (symbol.Equals("U"))
                    {
                        sSql.Append(" AND symbol in ('U')");
                    }
                    sSql.Append(" ORDER BY datum desc, datetime(beginn) desc ,  pause_beginn desc ");

                    IEnumerable<Models.ZeiterfassungSoll> query;

                    if (datum != default(DateTime))
                    {
                        query = db.Query<Models.ZeiterfassungSoll>(sSql.ToString(), fa, new DateTime(datum.Year, datum.Month, datum.Day, datum.Hour, datum.Minute, datum.Second).Ticks);
                    }
                    else
                    {
                        query = db.Query<Models.ZeiterfassungSoll>(sSql.ToString(), fa);
                    }
                    foreach (var oZeiterfassungSoll in query)
                    {
                        kollzeit.Add(oZeiterfassungSoll);
                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "getZeiterfassungSoll", ex.Message);
            }
            return kollzeit;
        }

        /// <summary>
        /// The two branches split sys_err: true returns rows with a non-empty Txt2, and false
        /// returns rows where Txt2 is null or empty. A NULL Txt2 fails the &lt;&gt; '' test, so no
        /// row appears in both.
        /// </summary>
        public ObservableCollection<Fehler> GetFehler(bool Txt2Email)
        {
            ObservableCollection<Fehler> publist = new ObservableCollection<Fehler>();
            try
            {
                lock (mSperre)
                {
                    StringBuilder sSql = new StringBuilder(" SELECT * FROM sys_err ");
                    if (Txt2Email)
                    {
                        sSql.Append("  WHERE Txt2<>''  ");
                    }
                    else
                    {
                        sSql.Append("  WHERE (Txt2 is null or Txt2='')  ");
                    }

                    foreach (var oFehler in db.Query<Models.Fehler>(sSql.ToString()))
                    {
                        publist.Add(oFehler);
                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "GetFehler", ex.Message);
            }
            return publist;
        }

        /// <summary>
        /// True when InsertOrReplace reports a written row, and false when it reports none or
        /// throws.
        /// </summary>
        public bool setFehler(Models.Fehler fehler)
        {
            int iRes = 0;
            try
            {
                lock (mSperre)
                {
                    iRes = db.InsertOrReplace(fehler);
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "setFehler", ex.Message);
            }
            return iRes > 0;
        }

        /// <summary>
        /// Plain Insert rather than InsertOrReplace, so a failing insert such as a constraint
        /// violation is logged and gives false.
        /// </summary>
        public bool setNachrichten(Models.Nachrichten nachrichten)
        {
            int iRes = 0;
            try
            {
                lock (mSperre)
                {
                    iRes = db.Insert(nachrichten);
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "setNachrichten", ex.Message);
            }
            return iRes > 0;
        }

        /// <summary>
        /// Plain Insert as in setNachrichten, and failures are logged under the same setNachrichten
        /// tag.
        /// </summary>
        public bool setNachrichtenAnlage(Models.NachrichtenAnlage nachrichtenanlage)
        {
            int iRes = 0;
            try
            {
                lock (mSperre)
                {
                    iRes = db.Insert(nachrichtenanlage);
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "setNachrichten", ex.Message);
            }
            return iRes > 0;
        }

        /// <summary>
        /// Insert or replace under the lock; the version 112 migration and getZeiterfassung read
        /// the rows this writes.
        /// </summary>
        public bool setZeiterfassung(Models.Zeiterfassung ze)
        {
            int iRes = 0;
            try
            {
                lock (mSperre)
                {
                    iRes = db.InsertOrReplace(ze);
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "setZeiterfassung", ex.Message);
            }
            return iRes > 0;
        }

        /// <summary>
        /// Unlike InsertOrReplace, this sends the whole list to InsertAll, which by default runs it
        /// in one transaction, so a failing row rolls back the batch; the error is then logged.
        /// </summary>
        public void Insert(System.Collections.IEnumerable lstDaten)
        {
            try
            {
                lock (mSperre)
                {

                    db.InsertAll(lstDaten);
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + "Insert", ex.Message);
            }
        }
    }

}
