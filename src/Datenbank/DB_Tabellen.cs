/*
 * Builds the text of CREATE TABLE statements, one public static method per table. Each method
 * appends column definitions in order and closes with a PRIMARY KEY clause. The methods run no
 * SQL, keep no state and do not call one another, so callers can ask for them in any order and
 * pass the strings to whatever executes them. Every statement uses "if not exists", so running it
 * against a database that already has the table leaves that table unchanged. A column added here
 * therefore only appears in tables created after the change.
 */
using System;
using System.Text;

namespace CaltaRo.Datenbank
{
    /// <summary>
    /// Statements zur Erstellung der Tabellen
    /// </summary>
    static class DB_Tabellen
    {
        /// <summary>
        /// Erstellung der Benutzereinstellungstabelle
        /// </summary>
        public static String sSelCreate_Ben_Einst()
        {
            //****** Tabelle anlegen ***************

            StringBuilder sSql = new StringBuilder();

            // The fragments join directly, so each one starts with whitespace and every column
            // fragment ends with a comma. A new column must keep its trailing comma and go before
            // the final PRIMARY KEY append, or the column list will not parse.
            sSql.Append(" CREATE TABLE if not exists Ben_Einst (  ");
            // f1 is the only key column, so the table holds at most one row per f1 value, and a
            // second insert with the same f1 is rejected. f1, fa and pnr are the only NOT NULL
            // columns, so an insert must supply at least these three.
            sSql.Append(" f1			        varchar (50)	 NOT NULL, ");
            sSql.Append(" fa			        char (3)	 NOT NULL, ");
            // pnr is text here, up to 50 characters, while var_pst, mob_nfc and kst_pnr declare a
            // float pnr and Neg_ZErf_Imp and Neg_ZtI_Zeit_Soll an int one.
            sSql.Append(" pnr			        varchar (50)	 NOT NULL, ");
            sSql.Append(" pnr_name		        varchar (255)	 NULL, ");
            sSql.Append(" f2			        varchar (255)	 NULL, ");
            sSql.Append(" server			    varchar (255)	 NULL, ");
            sSql.Append(" portnummer			varchar (255)	 NULL, ");
            sSql.Append(" imei			        varchar (255)	 NULL, ");
            sSql.Append(" vers_web			    varchar (255)	 NULL, ");
            // The many char(1) columns in this table hold a single character each; the defaults
            // further down use 'T' and 'F' for such flags.
            sSql.Append(" anmeldungerfolgreich  	char (1) NULL, ");
            // The datetime columns all allow NULL, so a row can exist before any of these times
            // has been recorded.
            sSql.Append(" anmeldungerfolgreich_datum  datetime	 NULL, ");
            sSql.Append(" neulesen			    char (1)	 NULL, ");
            sSql.Append(" bcd_blitz			    char (1)	 NULL, ");
            sSql.Append(" bcd			        char (1)	 NULL, ");
            sSql.Append(" bcd_ende			        char (1)	 NULL, ");
            sSql.Append(" Pnr_gelesen_am		datetime	 NULL, ");
            sSql.Append(" nfc_gelesen_am		datetime	 NULL, ");
            sSql.Append(" kst_gelesen_am		datetime	 NULL, ");
            sSql.Append(" benutzerrecht_nfc_anlage		int	 NULL, ");
            sSql.Append(" Angelegt_am		datetime	 NULL, ");
            sSql.Append(" Angelegt_von		varchar (100)	 NULL, ");
            sSql.Append(" Geaendert_am		datetime	 NULL, ");
            sSql.Append(" Geaendert_von		varchar (100)	 NULL , ");
            sSql.Append(" bcd_nfc			        char (1)	 NULL, ");
            sSql.Append(" bcd_gps			        char (1)	 NULL, ");
            sSql.Append(" bcd_kstmodus			        char (1)	 NULL, ");
            sSql.Append(" bcd_kstmodus_kst			        varchar (10)	 NULL, ");
            sSql.Append(" bcd_form_start		int	 NULL, ");
            // token is the widest text column in this table at 500 characters; longer values do
            // not fit the declared size.
            sSql.Append(" token			            varchar (500)	 NULL, ");
            sSql.Append(" zeit_beenden_auto		int	 NULL, ");
            sSql.Append(" anzeige_ist			            char (1)	 NULL, ");
            sSql.Append(" modul		        varchar (10)	 NULL, ");
            sSql.Append(" anzeige_genehmigt			            char (1)	 NULL, ");
            sSql.Append(" anzeigepsw			            varchar (50)	 NULL, ");
            // Only krankfoto, krankzusatz, urlaubzusatz, anzeigearbeitsplan and
            // monatssummearbeitsplan have DEFAULT values. An insert that omits them gets 'T' for
            // krankfoto and anzeigearbeitsplan and 'F' for the other three. For example, inserting
            // just f1, fa and pnr stores krankfoto 'T' and krankzusatz 'F'. An explicit NULL in
            // the insert still stores NULL, because these columns allow it.
            sSql.Append(" krankfoto		       char (1)	 NULL DEFAULT 'T', ");
            sSql.Append(" krankzusatz 		   char (1)	 NULL DEFAULT 'F', ");
            sSql.Append(" urlaubzusatz 		   char (1)  NULL DEFAULT 'F',  ");
            sSql.Append(" anzeigearbeitsplan   char (1)	 NULL DEFAULT 'T',  ");
            // krkgrund1 to krkgrund10 are ten separate columns with one value each. Holding an
            // eleventh value needs another column here, and existing tables will not get it
            // through this statement.
            sSql.Append(" krkgrund1   varchar (255)	 NULL ,  ");
            sSql.Append(" krkgrund2   varchar (255)	 NULL ,  ");
            sSql.Append(" krkgrund3   varchar (255)	 NULL ,  ");
            sSql.Append(" krkgrund4   varchar (255)	 NULL ,  ");
            sSql.Append(" krkgrund5   varchar (255)	 NULL ,  ");
            sSql.Append(" krkgrund6   varchar (255)	 NULL ,  ");
            sSql.Append(" krkgrund7   varchar (255)	 NULL ,  ");
            sSql.Append(" krkgrund8   varchar (255)	 NULL ,  ");
            sSql.Append(" krkgrund9   varchar (255)	 NULL ,  ");
            sSql.Append(" krkgrund10   varchar (255)	 NULL ,  ");
            // monatszurueckarbeitsplan is an int, while the neighbouring arbeitsplan settings are
            // char(1) flags.
            sSql.Append(" monatszurueckarbeitsplan  int NULL, ");
            sSql.Append(" monatssummearbeitsplan   char (1)	 NULL DEFAULT 'F',  ");
            // urlgrund1 to urlgrund10 follow the same ten-column pattern as krkgrund1 to
            // krkgrund10, each up to 255 characters.
            sSql.Append(" urlgrund1   varchar (255)	 NULL ,  ");
            sSql.Append(" urlgrund2   varchar (255)	 NULL ,  ");
            sSql.Append(" urlgrund3   varchar (255)	 NULL ,  ");
            sSql.Append(" urlgrund4   varchar (255)	 NULL ,  ");
            sSql.Append(" urlgrund5   varchar (255)	 NULL ,  ");
            sSql.Append(" urlgrund6   varchar (255)	 NULL ,  ");
            sSql.Append(" urlgrund7   varchar (255)	 NULL ,  ");
            sSql.Append(" urlgrund8   varchar (255)	 NULL ,  ");
            sSql.Append(" urlgrund9   varchar (255)	 NULL ,  ");
            sSql.Append(" urlgrund10   varchar (255)	 NULL ,  ");
            sSql.Append(" nachricht_namean   varchar (255)	 NULL ,  ");
            // This fragment ends without a trailing space, but the next append begins with spaces,
            // so the comma stays separated from PRIMARY KEY.
            sSql.Append(" foto_zoom           float        NULL,");

            // Closes both the column list and the statement; the key column named here must match
            // a column declared above.
            sSql.Append("      PRIMARY KEY (f1 ));");

            // Each call fills a fresh StringBuilder, so repeated calls return equal text and share
            // no builder between them.
            return sSql.ToString();
        }

        /// <summary>
        /// Erstellung der Personale
        /// </summary>
        public static String sSelCreateVar_Pst()
        {
            //****** Tabelle anlegen ***************

            StringBuilder sSql = new StringBuilder();

            // var_pst is keyed on the pair (fa, pnr), so the same pnr can exist once per fa value.
            // For example, ('001', 42) and ('002', 42) are two rows, but a second ('001', 42) is
            // rejected.
            sSql.Append(" CREATE TABLE if not exists var_pst ( ");
            sSql.Append(" fa   char (3)  NOT NULL, ");
            // fa and pnr are the only NOT NULL columns of var_pst; every other column may stay
            // NULL on insert.
            sSql.Append(" pnr			float NOT     NULL,");
            sSql.Append(" pnr_mat         char(10)    NULL,");
            sSql.Append(" nachname			varchar (40)	 NULL,");
            sSql.Append(" vorname			varchar (40)	 NULL,");
            sSql.Append(" vorsatz         char(40)    NULL,");
            sSql.Append(" titel           char(40)    NULL,");
            sSql.Append(" strasse         char(40)    NULL,");
            sSql.Append(" plz         char(10)    NULL,");
            sSql.Append(" ort         char(30)    NULL,");
            sSql.Append(" abteilg         char(40)    NULL,");
            sSql.Append(" betr_st         int      NULL,");
            sSql.Append(" abr_kr          int      NULL,");
            sSql.Append(" art_abr         int      NULL,");
            // The three entry and exit date pairs, eintritt/austritt, eintritt2/austritt2 and
            // eintritt3/austritt3, are separate nullable columns. The table enforces no ordering
            // between them.
            sSql.Append(" eintritt        datetime     NULL,");
            sSql.Append(" austritt        datetime     NULL,");
            sSql.Append(" arb_kz          int      NULL,");
            sSql.Append(" gf_kz           int      NULL,");
            sSql.Append(" az_mo           float        NULL,");
            sSql.Append(" az_wo           float        NULL,");
            sSql.Append(" az_tg           float        NULL,");
            // std_l_1 to std_l_9 are nine numbered float columns; a tenth value would need a new
            // column.
            sSql.Append(" std_l_1         float        NULL,");
            sSql.Append(" std_l_2         float        NULL,");
            sSql.Append(" std_l_3         float        NULL,");
            sSql.Append(" std_l_4         float        NULL,");
            sSql.Append(" std_l_5         float        NULL,");
            sSql.Append(" std_l_6         float        NULL,");
            sSql.Append(" std_l_7         float        NULL,");
            sSql.Append(" std_l_8         float        NULL,");
            sSql.Append(" std_l_9         float        NULL,");
            sSql.Append(" kst         int      NULL,");
            sSql.Append(" status          char(1)     NULL,");
            sSql.Append(" eintritt2       datetime     NULL,");
            sSql.Append(" austritt2       datetime     NULL,");
            sSql.Append(" eintritt3       datetime     NULL,");
            sSql.Append(" austritt3       datetime     NULL,");
            // sperrkz is a smallint, while the later Gesperrt column is char(1); the two are
            // independent columns.
            sSql.Append(" sperrkz         smallint     NULL,");
            sSql.Append(" arbende         datetime     NULL,");
            sSql.Append(" aufende         datetime     NULL,");
            sSql.Append(" u_version       char(1)     NULL,");
            sSql.Append(" urlans          float        NULL,");
            sSql.Append(" bland           smallint     NULL,");
            sSql.Append(" telnr           char(20)    NULL,");
            sSql.Append(" fax         char(20)    NULL,");
            sSql.Append(" kranktage       float        NULL,");
            sSql.Append(" stkl            char(1)     NULL,");
            sSql.Append(" bgs         varchar(5)  NULL,");
            sSql.Append(" sozidat         datetime     NULL,");
            sSql.Append(" UrlTarif        float        NULL,");
            sSql.Append(" UrlLetzt        float        NULL,");
            sSql.Append(" UrlLauf         float        NULL,");
            sSql.Append(" Geburtstag      datetime     NULL,");
            sSql.Append(" Ueberstd        float        NULL,");
            sSql.Append(" EMail           varchar(255)    NULL,");
            // Info, Pop_Txt and PopWarn_Txt use the text type, so they have no declared length,
            // unlike the varchar columns around them.
            sSql.Append(" Info            text         NULL,");
            sSql.Append(" Mobil           varchar(30)     NULL,");
            sSql.Append(" BLZ         varchar(8)  NULL,");
            sSql.Append(" BLZ_Bez         varchar(255)    NULL,");
            sSql.Append(" Kto         varchar(10)     NULL,");
            sSql.Append(" Gruppen         varchar(255)    NULL,");
            sSql.Append(" PGS         smallint     NULL,");
            sSql.Append(" Gleitzone       char(1)     NULL,");
            sSql.Append(" Sachbearbeiter      varchar(20)     NULL,");
            sSql.Append(" Geschlecht      char(1)     NULL,");
            sSql.Append(" Land            varchar(40)     NULL,");
            // The Angelegt and Geaendert timestamp and user-name columns appear in most tables of
            // this class and are all nullable. Nothing in the statement fills them automatically.
            sSql.Append(" Angelegt_am     datetime     NULL,");
            sSql.Append(" Angelegt_von        varchar(100)    NULL,");
            sSql.Append(" Geaendert_am        datetime     NULL,");
            sSql.Append(" Geaendert_von       varchar(100)    NULL,");
            sSql.Append(" Gesperrt        char(1)     NULL,");
            sSql.Append(" AufEnde_Bem     varchar(255)    NULL,");
            sSql.Append(" ArbEnde_Bem     varchar(255)    NULL,");
            sSql.Append(" Pop_Txt         text         NULL,");
            sSql.Append(" Pop_Fkt         varchar(255)    NULL,");
            sSql.Append(" PopWarn_Txt     text         NULL,");
            sSql.Append(" PopWarn_Fkt     varchar(255)    NULL,");
            sSql.Append(" UrlGenommen     float        NULL,");
            sSql.Append(" ProbEnde        datetime     NULL,");
            sSql.Append(" ProbEnde_Bem        varchar(255)    NULL,");
            sSql.Append(" BefEnde         datetime     NULL,");
            sSql.Append(" BefEnde_Bem     varchar(255)    NULL,");
            sSql.Append(" SV_Nr           varchar(20)     NULL,");
            sSql.Append(" KrK         varchar(255)    NULL,");
            sSql.Append(" FehltagKst      char(1)     NULL,");
            sSql.Append(" Loa_DiPla       smallint     NULL,");
            sSql.Append(" Telefon_D       varchar(50)     NULL,");
            sSql.Append(" Fax_D           varchar(50)     NULL,");
            sSql.Append(" Mobil_D         varchar(50)     NULL,");
            sSql.Append(" EMail_D         varchar(255)    NULL,");
            sSql.Append(" Initialen       varchar(50)     NULL,");
            // BefEnde2 to BefEnde5 each pair a datetime with a *_Bem remark column, mirroring
            // BefEnde and BefEnde_Bem above.
            sSql.Append(" BefEnde2        datetime     NULL,");
            sSql.Append(" BefEnde2_Bem        varchar(255)    NULL,");
            sSql.Append(" BefEnde3        datetime     NULL,");
            sSql.Append(" BefEnde3_Bem        varchar(255)    NULL,");
            sSql.Append(" DispoKontaktart     char(6)     NULL,");
            sSql.Append(" DispoKontaktart_D   char(6)     NULL,");
            sSql.Append(" BefEnde4        datetime     NULL,");
            sSql.Append(" BefEnde4_Bem        varchar(255)    NULL,");
            sSql.Append(" BefEnde5        datetime     NULL,");
            sSql.Append(" BefEnde5_Bem        varchar(255)    NULL,");
            sSql.Append(" Unbefristet     char(1)     NULL,");
            // IBAN and BIC are text up to 50 characters, separate from the BLZ and Kto columns
            // earlier in the list.
            sSql.Append(" IBAN            varchar(50)     NULL,");
            sSql.Append(" BIC         varchar(50)     NULL,");
            sSql.Append(" maxVerdienst        float        NULL,");
            sSql.Append(" Lfdnr           smallint     NULL,");
            sSql.Append(" Urlans_Abr      float        NULL,");
            sSql.Append(" Ds_Tg_Fakt      float        NULL,");
            sSql.Append(" NachtUndSonnFeier   char(1)     NULL,");
            sSql.Append(" Name_Zusatz     varchar(255)    NULL,");


            // The composite key closes the statement; both key columns are the NOT NULL ones
            // declared at the top.
            sSql.Append(" PRIMARY KEY ( fa,pnr ));");


            return sSql.ToString();
        }




        /// <summary>
        /// Erstellung der Kontaktdokumente (Schilder und Berichte)
        /// </summary>
        public static String sSelCreateDokum()
        {
            //***************** tablle anlegen *************************

            string ssql = "CREATE TABLE if not exists Cr_Kontakte_Dokum (  guid			varchar (50)	 NOT NULL, guid_kontakte			varchar (50)	 NULL, anhang			varchar (50)	 NULL, anlage_bez			varchar (255)	 NULL, ";

            // This method joins string pieces with + instead of a StringBuilder. The result is the
            // same single statement, and each piece must still end with a comma and space before
            // the next column starts. The anlage column is declared as BLOB.
            ssql = ssql + "anlage    BLOB  NULL ,  anlage_dat_name			varchar (255)	 NULL, angelegt_von			varchar (100)	 NULL, angelegt_am			datetime	 NULL, geaendert_von			varchar (100)	 NULL, geaendert_am			datetime	 NULL, ";
            ssql = ssql + "geloescht_von			varchar (100)	 NULL, geloescht_am			datetime	 NULL, guid_ordner varchar (50)   NULL, datum_von			datetime	 NULL, datum_bis			datetime	 NULL, ";
            // fa, nummer1, nummer2, extern and nummer3 carry no NULL or NOT NULL clause, so in SQL
            // they accept NULL by default.
            ssql = ssql + "fa  char (3), nummer1 varchar (20),   nummer2 varchar (20),  extern varchar (2),   ";
            // sync is NOT NULL, so every insert into Cr_Kontakte_Dokum must give it a value.
            ssql = ssql + "sync char (1)	 NOT NULL, ";

            ssql = ssql + "guid_schl			varchar (50)	   NULL, pnr varchar (20) NULL,  ";
            ssql = ssql + "guid_apa			varchar (50)	   NULL, guid_name			varchar (255)	   NULL,";
            ssql = ssql + "guid_schl_pnr			varchar (50)	   NULL, ";
            ssql = ssql + "bem			varchar (255)	   NULL, ";
            ssql = ssql + "gelesen			char (1)	 NULL, ";
            ssql = ssql + " name			varchar (200)	 NULL,  ";

            // latitude and longitude are plain floats with no range constraint, so the statement
            // accepts any numeric value.
            ssql = ssql + " latitude  float   NULL,  longitude  float   NULL,  allato char (1) NULL,  inhalt			text		 NULL,  ";

            ssql = ssql + " reklamationsart			varchar (255)	 NULL,  formular			varchar (255)	 NULL,  ";

            // guid_dokument is NOT NULL but is not part of the key, so two rows may carry the same
            // guid_dokument.
            ssql = ssql + " jahr			smallint	 NULL,  lfdnr			float		 NULL,  guid_dokument			varchar (50)	 NOT NULL, ";

            ssql = ssql + "nummer3 varchar (20),  ";

            ssql = ssql + " angelegt_geraet			char (1)	 NULL, ";

            // gelt_ab is a nullable datetime, and ordner_name sits next to the separate
            // guid_ordner column declared earlier.
            ssql = ssql + " gelt_ab datetime NULL,  ordner_name varchar (50)   NULL, ";

            ssql = ssql + "ausrichtung			char (1)	 NULL, ";

            ssql = ssql + "erledigt char (1)	 NULL, geloescht char (1)	 NULL, sub varchar (20) NULL, ";

            // guid_nachricht and angelegt_von_name are NOT NULL. Together with guid, sync and
            // guid_dokument, these are the five values every insert must supply.
            ssql = ssql + "  guid_nachricht			varchar (50)	 NOT NULL, angelegt_von_name			varchar (100)	 NOT NULL, ticket			varchar (50)	 NULL, ";

            // The key is the single guid column declared first, so each guid identifies exactly
            // one row.
            ssql = ssql + "PRIMARY KEY ( Guid ));";
            return ssql;
        }

        /// <summary>
        /// Stämme Leistungen und Löhne
        /// </summary>
        public static String sSelCreate_Neg_Leistung_Loa()
        {
            // Neg_Leistung_Loa is keyed on (Fa, Loa_Kz), and these are its only NOT NULL columns.
            // Loa and Loa_GfB are nullable ints beside the key.
            StringBuilder sSql = new StringBuilder();

            //****** Tabelle anlegen ***************


            sSql.Append(" CREATE TABLE if not exists Neg_Leistung_Loa (  ");
            sSql.Append(" Fa			char (3)	 NOT NULL, ");
            sSql.Append(" Loa_Kz			varchar (50)	 NOT NULL, ");
            sSql.Append(" Loa			int		 NULL, ");
            sSql.Append(" Loa_GfB			int		 NULL, ");
            sSql.Append(" Bem			varchar (255)	 NULL, ");
            sSql.Append(" Art			char (1)	 NULL, ");
            sSql.Append(" Angelegt_am		datetime	 NULL, ");
            sSql.Append(" Angelegt_von		varchar (100)	 NULL, ");
            sSql.Append(" Geaendert_am		datetime	 NULL, ");
            sSql.Append(" Geaendert_von		varchar (100)	 NULL , ");
            // With the composite key, one Loa_Kz may repeat across different Fa values but only
            // once within each Fa.
            sSql.Append("      PRIMARY KEY (Fa, Loa_Kz ));");

            return sSql.ToString();
        }

        /// <summary>
        /// Builds kst_rev. Its key includes guid alongside fa, kst and rev, so two rows may share
        /// fa, kst and rev as long as their guid differs. The key therefore does not make a rev
        /// number unique per kst.
        /// </summary>
        public static String sSelCreateKst_Rev()
        {
            // The StringBuilder starts out holding the opening CREATE clause, so the appends that
            // follow add only column definitions.
            StringBuilder sSql = new StringBuilder("  CREATE TABLE if not exists kst_rev (  ");
            // Pop Revisionsdaten 
            sSql.Append("  	guid			varchar (50)	 NOT NULL, ");
            sSql.Append("  	fa			char (3)	 NOT NULL, ");
            sSql.Append("  	kst			int		 NOT NULL, ");
            // guid, fa, kst and rev are all NOT NULL because all four are key columns.
            sSql.Append("  	rev			int		 NOT NULL, ");
            sSql.Append("  	bez			varchar (255)	 NULL, ");
            sSql.Append("  	angelegt_am		datetime	 NULL, ");
            sSql.Append("  	angelegt_von		varchar (100)	 NULL, ");
            sSql.Append("  	geaendert_am		datetime	 NULL, ");
            sSql.Append("  	geaendert_von		varchar (100)	 NULL, ");
            // gesperrt is the only char(1) column here and, like the audit columns, may be NULL.
            sSql.Append("  	gesperrt		char (1)    NULL, ");
            sSql.Append("      PRIMARY KEY (  guid, fa,kst,rev ));");
            return sSql.ToString();
        }

        /// <summary>
        /// Builds obk_kst, keyed on (fa, kst); fa and kst are its only NOT NULL columns.
        /// </summary>
        public static String sSelCreate_obk_kst()
        {
            StringBuilder sSql = new StringBuilder("  CREATE TABLE if not exists obk_kst (  ");
            sSql.Append(" 	fa			char (3)	 NOT NULL, ");
            sSql.Append(" 	kst			int		 NOT NULL, ");
            sSql.Append(" 	u_version		char (1)	 NULL, ");
            sSql.Append(" 	bez			varchar (255)	 NULL, ");
            sSql.Append(" 	n2			varchar (40)	 NULL, ");
            sSql.Append(" 	n3			varchar (40)	 NULL, ");
            sSql.Append(" 	str			varchar (255)	 NULL, ");
            sSql.Append(" 	plz			char (10)	 NULL, ");
            sSql.Append(" 	ort			varchar (255)	 NULL, ");
            sSql.Append(" 	obl			int		 NULL, ");
            sSql.Append(" 	verd			int		 NULL, ");
            // bem, Pop_Txt, PopWarn_Txt and Info use text, while Pop_Fkt and PopWarn_Fkt are
            // limited to 50 characters in this table.
            sSql.Append(" 	bem			text		 NULL, ");
            sSql.Append(" 	obl_kst			char (1)	 NULL, ");
            sSql.Append(" 	Gesperrt		char (1)	 NULL, ");
            sSql.Append(" 	Dru_Bud			char (1)	 NULL, ");
            sSql.Append(" 	Dru_Loli_Neg		char (1)	 NULL, ");
            sSql.Append(" 	Land			varchar (40)	 NULL, ");
            sSql.Append(" 	Kd			char (6)	 NULL, ");
            sSql.Append(" 	Obj			char (6)	 NULL, ");
            sSql.Append(" 	Lart			smallint	 NULL, ");
            sSql.Append(" 	Kal			char (10)	 NULL, ");
            sSql.Append(" 	Email			varchar (255)	 NULL, ");
            sSql.Append(" 	WWW			varchar (255)	 NULL, ");
            sSql.Append(" 	Telefon			varchar (255)	 NULL, ");
            sSql.Append(" 	Fax			varchar (255)	 NULL, ");
            sSql.Append(" 	Mobil			varchar (255)	 NULL, ");
            // The user-name audit columns here allow 40 characters, compared with 100 in most of
            // the other tables in this class.
            sSql.Append(" 	Angelegt_Von		varchar (40)	 NULL, ");
            sSql.Append(" 	Angelegt_Am		datetime	 NULL, ");
            sSql.Append(" 	Geaendert_Von		varchar (40)	 NULL, ");
            sSql.Append(" 	Geaendert_Am		datetime	 NULL, ");
            sSql.Append(" 	Beginn			datetime	 NULL, ");
            sSql.Append(" 	Ende			datetime	 NULL, ");
            // Pause and Dauer are floats, while Beginn, Ende and Pause_Beginn are datetimes,
            // matching the time columns of Neg_ZErf_Imp and Neg_ZtI_Zeit_Soll.
            sSql.Append(" 	Pause			float		 NULL, ");
            sSql.Append(" 	Dauer			float		 NULL, ");
            sSql.Append(" 	Pop_Txt			text		 NULL, ");
            sSql.Append(" 	Pop_Fkt			varchar (50)	 NULL, ");
            sSql.Append(" 	PopWarn_Txt		text		 NULL, ");
            sSql.Append(" 	PopWarn_Fkt		varchar (50)	 NULL, ");
            sSql.Append(" 	Pause_Beginn		datetime	 NULL, ");
            sSql.Append(" 	Obl_Vert		int		 NULL, ");
            sSql.Append(" 	EMail_AS		varchar (255)	 NULL, ");
            sSql.Append(" 	Gesperrt_Ab		datetime	 NULL, ");
            sSql.Append(" 	Info			text		 NULL, ");
            sSql.Append(" 	obl_vert_aktiv		char (1)	 NULL, ");
            sSql.Append(" 	Kst_Modus			int		 NULL, ");
            sSql.Append(" 	GarraRio_Scan			int		 NULL, ");
            sSql.Append("      PRIMARY KEY (  fa, kst ));");
            return sSql.ToString();
        }

        /// <summary>
        /// Builds mob_nfc, keyed on nfc alone, which is also its only NOT NULL column. fa and kst
        /// may therefore be NULL, so a row need not point at any kst.
        /// </summary>
        public static String sSelCreate_mob_nfc()
        {
            StringBuilder sSql = new StringBuilder("  CREATE TABLE if not exists mob_nfc (  ");
            sSql.Append(" 	nfc			varchar (50)	 NOT NULL, ");
            sSql.Append(" 	bez			varchar (500)	 NULL, ");
            sSql.Append(" 	fa			char (3)	 NULL, ");
            sSql.Append(" 	kst			int		 NULL, ");
            sSql.Append(" 	kst_bez			varchar (500)		 NULL, ");
            sSql.Append(" 	kd			char (6)	 NULL, ");
            sSql.Append(" 	obj			char (6)	 NULL, ");
            sSql.Append(" 	apa			varchar (50)	 NULL, ");
            // pnr is a nullable float here, so a row can exist without any pnr.
            sSql.Append(" 	pnr			float		 NULL, ");
            sSql.Append(" 	obl			int		 NULL, ");
            sSql.Append(" 	invnr			varchar (20)	 NULL, ");
            sSql.Append(" 	gesperrt		char (1)	 NULL, ");
            sSql.Append(" 	gesperrt_ab		datetime	 NULL, ");
            sSql.Append(" 	angelegt_von		varchar (100)	 NULL, ");
            sSql.Append(" 	angelegt_am		datetime	 NULL, ");
            sSql.Append("   geaendert_von		varchar (100)	 NULL, ");
            sSql.Append(" 	geaendert_am		datetime	 NULL , ");
            // sync is a nullable char(1) in this table, whereas Cr_Kontakte_Dokum declares its
            // sync column NOT NULL.
            sSql.Append(" 	sync		char (1)	 NULL, ");
            sSql.Append("     PRIMARY KEY (  nfc ));");
            return sSql.ToString();


        }

        /// <summary>
        /// Builds Neg_ZErf_Imp. Its NOT NULL columns are the five key columns plus jahr, asnr and
        /// qr_code, so an insert has to provide all eight.
        /// </summary>
        public static String sSelCreate_Neg_ZErf_Imp()
        {
            StringBuilder sSql = new StringBuilder(" CREATE TABLE if not exists Neg_ZErf_Imp (  ");

            sSql.Append(" 	guid			varchar (50)	 NOT NULL, ");
            sSql.Append(" 	fa			char (3)	 NOT NULL, ");
            // pnr is an int here, and kst is an int as well.
            sSql.Append(" 	pnr			int		 NOT NULL, ");
            sSql.Append(" 	kst			int		 NOT NULL, ");
            sSql.Append(" 	datum			datetime	NOT NULL, ");
            sSql.Append(" 	beginn			datetime	 NULL, ");
            sSql.Append(" 	ende			datetime	 NULL, ");
            // pause and pause_beginn are followed by five numbered pairs, pause1/pause_beginn1 to
            // pause5/pause_beginn5, each a nullable float plus a datetime.
            sSql.Append(" 	pause			float		 NULL, ");
            sSql.Append(" 	pause_beginn		datetime	 NULL, ");
            sSql.Append(" 	dauer			float		 NULL, ");
            sSql.Append(" 	symbol			char (2)	 NULL, ");
            sSql.Append(" 	korrektur		char (1)	 NULL, ");
            sSql.Append(" 	menge			float		 NULL, ");
            sSql.Append(" 	export			char (1)	 NULL, ");
            sSql.Append(" 	sync			char (1)	 NULL, ");
            sSql.Append(" 	pnr_name			varchar (255)	 NULL, ");
            sSql.Append(" 	angelegt_am		datetime	 NULL, ");
            sSql.Append(" 	angelegt_von		varchar (100)	 NULL, ");
            sSql.Append(" 	geaendert_am		datetime	 NULL, ");
            sSql.Append(" 	geaendert_von		varchar (100)	 NULL,");
            // latitude and longitude have separate latitude_ende and longitude_ende counterparts
            // further down, all nullable floats.
            sSql.Append(" 	latitude			float		 NULL, ");
            sSql.Append(" 	longitude			float		 NULL, ");
            sSql.Append(" 	programm			varchar (255)	 NULL, ");
            sSql.Append(" 	rev			varchar (50)	 NULL, ");
            sSql.Append(" 	latitude_ende			float		 NULL, ");
            sSql.Append(" 	longitude_ende			float		 NULL, ");
            sSql.Append(" 	grund			varchar (500)	 NULL,");
            sSql.Append(" 	pause1			float		 NULL, ");
            sSql.Append(" 	pause_beginn1		datetime	 NULL, ");
            sSql.Append(" 	pause2			float		 NULL, ");
            sSql.Append(" 	pause_beginn2		datetime	 NULL, ");
            sSql.Append(" 	pause3			float		 NULL, ");
            sSql.Append(" 	pause_beginn3		datetime	 NULL, ");
            sSql.Append(" 	pause4			float		 NULL, ");
            sSql.Append(" 	pause_beginn4		datetime	 NULL, ");
            sSql.Append(" 	pause5			float		 NULL, ");
            sSql.Append(" 	pause_beginn5		datetime	 NULL, ");
            sSql.Append(" 	zeitmanipulation			char (1)	 NULL, ");
            // jahr, asnr and qr_code are required on insert even though they are not part of the
            // key.
            sSql.Append(" 	jahr			int		 NOT NULL, ");
            sSql.Append(" 	asnr			int		 NOT NULL, ");
            sSql.Append(" 	qr_code			char (1)	 NOT NULL, ");
            sSql.Append(" 	bemerkung varchar (500)	 NULL, ");
            sSql.Append(" 	qrcode_beginn varchar (50)	 NULL, ");
            sSql.Append(" 	qrcode_ende varchar (50)	 NULL, ");
            // The key has five columns: one row per combination of guid, fa, pnr, kst and datum.
            // Because guid is included, rows that agree on fa, pnr, kst and datum are still
            // distinct when their guid differs.
            sSql.Append(" 	PRIMARY KEY (	guid, fa, pnr, kst, datum)) ");

            return sSql.ToString();
        }

        /// <summary>
        /// Nachrichten
        /// </summary>
        public static String sSelCreate_sys_message()
        {
            // Builds sys_message, keyed on Guid. Guid and Art are its only NOT NULL columns, so an
            // insert needs at least these two.
            StringBuilder sSql = new StringBuilder(" CREATE TABLE if not exists sys_message (  ");
            sSql.Append(" 	Guid			varchar (50)	 NOT NULL, ");
            sSql.Append(" 	Mobil			varchar (255)	 NULL, ");
            sSql.Append(" 	Art			varchar (255)	 NOT NULL, ");
            sSql.Append(" 	Benutzer		varchar (50)	 NULL, ");
            sSql.Append(" 	Benutzer_Von		varchar (50)	 NULL, ");
            sSql.Append(" 	Bezeichnung		text		 NULL, ");
            sSql.Append(" 	Bemerkung		text		 NULL, ");
            sSql.Append(" 	Angelegt_von		varchar (100)	 NULL, ");
            sSql.Append(" 	Angelegt_Am		datetime	 NULL, ");
            sSql.Append(" 	Geaendert_Von		varchar (100)	 NULL, ");
            sSql.Append(" 	Geaendert_Am		datetime	 NULL, ");
            sSql.Append(" 	Geloescht_Von		varchar (100)	 NULL, ");
            sSql.Append(" 	Geloescht_Am		datetime	 NULL, ");
            sSql.Append(" 	Geloescht		char (1)	 NULL, ");
            sSql.Append(" 	Fa			char (3)	 NULL, ");
            sSql.Append(" 	Kd			char (6)	 NULL, ");
            sSql.Append(" 	Obj			char (6)	 NULL, ");
            sSql.Append(" 	Kst			int		 NULL, ");
            sSql.Append(" 	Jahr			smallint	 NULL, ");
            sSql.Append(" 	Datum			datetime	 NULL, ");
            // RNr and AsNr are floats, while Pnr and Kst are ints in this table.
            sSql.Append(" 	RNr			float		 NULL, ");
            sSql.Append(" 	Obl			int		 NULL, ");
            sSql.Append(" 	Abteilung		varchar (255)	 NULL, ");
            sSql.Append(" 	AsNr			float		 NULL, ");
            sSql.Append(" 	Team			char (6)	 NULL, ");
            sSql.Append(" 	Tour			char (6)	 NULL, ");
            sSql.Append(" 	Region			char (6)	 NULL, ");
            sSql.Append(" 	Lart			smallint	 NULL, ");
            sSql.Append(" 	Pnr			int		 NULL, ");
            sSql.Append(" 	Kalk			varchar (20)	 NULL, ");
            sSql.Append(" 	OrderNr			varchar (20)	 NULL, ");
            sSql.Append(" 	posnr			smallint	 NULL, ");
            sSql.Append(" 	Gelesen			char (1)	 NULL, ");
            sSql.Append(" 	Erledigt		char (1)	 NULL, ");
            sSql.Append(" 	Guid_Von		varchar (50)	 NULL, ");
            sSql.Append(" 	bem_kd			varchar (255)	 NULL, ");
            sSql.Append(" 	invnr			char (20)	 NULL, ");
            sSql.Append(" 	Guid_Schl		varchar (50)	 NULL, ");
            sSql.Append(" 	Guid_Apa		varchar (50)	 NULL, ");
            sSql.Append(" 	Guid_ApaName		varchar (255)	 NULL, ");
            sSql.Append(" 	IntNr			varchar (20)	 NULL, ");
            // bem_an is a fixed-length char(255), unlike the varchar(255) bem_kd above.
            sSql.Append(" 	bem_an			char (255)	 NULL, ");
            sSql.Append(" 	Guid_Message		varchar (50)	 NULL, ");
            sSql.Append(" 	kdn1			varchar (255)	 NULL, ");
            sSql.Append(" 	kdn2			varchar (255)	 NULL, ");
            sSql.Append(" 	kdn3			text		 NULL, ");
            sSql.Append(" 	kdstr			varchar (255)	 NULL, ");
            sSql.Append(" 	kdplz1			varchar (10)	 NULL, ");
            sSql.Append(" 	kdort1			varchar (255)	 NULL, ");
            sSql.Append(" 	objn1			varchar (255)	 NULL, ");
            sSql.Append(" 	objn2			varchar (255)	 NULL, ");
            sSql.Append(" 	objn3			text		 NULL, ");
            sSql.Append(" 	objstr			varchar (255)	 NULL, ");
            sSql.Append(" 	objplz1			varchar (10)	 NULL, ");
            sSql.Append(" 	objort1			varchar (255)	 NULL, ");
            sSql.Append(" 	nachname		varchar (255)	 NULL, ");
            sSql.Append(" 	vorname			varchar (255)	 NULL, ");
            sSql.Append(" 	kst_bez			varchar (255)	 NULL, ");
            sSql.Append(" 	benutzer_bez		varchar (255)	 NULL, ");
            sSql.Append(" 	benutzer_von_bez	varchar (255)	 NULL, ");
            sSql.Append(" 	team_bez		varchar (255)	 NULL, ");
            sSql.Append(" 	lfr			varchar (20)	 NULL, ");
            sSql.Append(" 	lfr_n1			varchar (255)	 NULL, ");
            sSql.Append(" 	uindex			varchar (20)	 NULL, ");
            sSql.Append(" 	obj_as_winter		char (6)	 NULL, ");
            sSql.Append(" 	sub			char (6)	 NULL, ");
            sSql.Append(" 	Ticket			varchar (20)	 NULL, ");
            sSql.Append(" 	Status			int		 NULL, ");
            sSql.Append(" 	farbe_message		float		 NULL, ");
            // zeit_server, Datum_Von and Datum_Bis are nullable datetimes next to the separate
            // Datum column.
            sSql.Append(" 	zeit_server		datetime	 NULL, ");
            sSql.Append(" 	Datum_Von		datetime	 NULL, ");
            sSql.Append(" 	Datum_Bis		datetime	 NULL, ");
            // The Von_ columns form their own group, Von_Benutzer, Von_Fa, Von_Pnr, guid_von_msg
            // and Von_Name, separate from Benutzer_Von and Guid_Von declared earlier.
            sSql.Append(" Von_Benutzer    varchar (50)   NULL, ");
            sSql.Append(" Von_Fa    char (3)   NULL, ");
            sSql.Append(" Von_Pnr  int NULL, ");
            sSql.Append(" guid_von_msg varchar (50)   NULL, ");
            sSql.Append(" Von_Name varchar (500)   NULL, ");
            sSql.Append(" An_Name varchar (500)   NULL, ");
            // The single-column key makes Guid unique per message row.
            sSql.Append("     PRIMARY KEY(Guid)) ");

            return sSql.ToString();
        }

        /// <summary>
        /// Builds sys_message_anlage, keyed on guid, which is its only NOT NULL column.
        /// guid_sys_message is nullable and has no foreign key clause, so the statement enforces no
        /// link through it.
        /// </summary>
        public static String sSelCreate_sys_message_anlage()
        {
            StringBuilder sSql = new StringBuilder(" CREATE TABLE if not exists sys_message_anlage (  ");
            sSql.Append(" 	guid			varchar (50)	 NOT NULL, ");
            sSql.Append(" 	guid_sys_message	varchar (50)	 NULL, ");
            sSql.Append(" 	bez			varchar (255)	 NULL, ");
            sSql.Append(" 	dat_name		varchar (255)	 NULL, ");
            // daten is declared with the image type, whereas Cr_Kontakte_Dokum declares its binary
            // column as BLOB.
            sSql.Append(" 	daten			image		 NULL, ");
            sSql.Append(" 	angelegt_von		varchar (40)	 NULL, ");
            sSql.Append(" 	angelegt_am		datetime	 NULL, ");
            sSql.Append(" 	geaendert_von		varchar (40)	 NULL, ");
            sSql.Append(" 	geaendert_am		datetime	 NULL, ");
            sSql.Append(" 	email			char (1)	 NULL, ");
            sSql.Append(" 	sync			char (1)	 NULL, ");
            sSql.Append(" 	dat_ext			varchar (10)	 NULL, ");
            sSql.Append(" 	fa			char (3)	 NULL, ");
            sSql.Append(" 	kd			char (6)	 NULL, ");
            sSql.Append(" 	obj			char (6)	 NULL, ");
            sSql.Append(" 	kst			int		 NULL, ");
            sSql.Append(" 	jahr			smallint	 NULL, ");
            sSql.Append(" 	datum			datetime	 NULL, ");
            sSql.Append(" 	rnr			float		 NULL, ");
            sSql.Append(" 	obl			int		 NULL, ");
            sSql.Append(" 	abteilung		varchar (255)	 NULL, ");
            sSql.Append(" 	asnr			float		 NULL, ");
            sSql.Append(" 	team			char (6)	 NULL, ");
            sSql.Append(" 	tour			char (6)	 NULL, ");
            sSql.Append(" 	region			char (6)	 NULL, ");
            sSql.Append(" 	lart			smallint	 NULL, ");
            sSql.Append(" 	pnr			int		 NULL, ");
            sSql.Append(" 	kalk			varchar (20)	 NULL, ");
            sSql.Append(" 	ordernr			varchar (20)	 NULL, ");
            sSql.Append(" 	posnr			int		 NULL, ");
            sSql.Append(" 	invnr			char (20)	 NULL, ");
            sSql.Append(" 	guid_Schl		varchar (50)	 NULL, ");
            sSql.Append(" 	guid_apa		varchar (50)	 NULL, ");
            sSql.Append(" 	guid_apaname		varchar (255)	 NULL, ");
            sSql.Append(" 	intNr			varchar (20)	 NULL, ");
            sSql.Append(" 	lfr			varchar (20)	 NULL, ");
            sSql.Append(" 	uindex			varchar (20)	 NULL, ");
            sSql.Append(" 	obj_as_winter		char (6)	 NULL, ");
            sSql.Append(" 	art			int		 NULL, ");
            sSql.Append(" 	latitude		float		 NULL, ");
            sSql.Append(" 	longitude		float		 NULL, ");
            sSql.Append(" 	email_gesendet		varchar (2)	 NULL, ");
            sSql.Append(" 	arbeit			char (1)	 NULL, ");
            sSql.Append(" 	ausrichtung			char (1)	 NULL, ");
            sSql.Append(" 	sub			char (6)	 NULL, ");
            sSql.Append(" 	guid_kontakte		varchar (50)	 NULL, ");
            // stm_json is text with no length limit, while grund and bem are capped at 1000
            // characters.
            sSql.Append(" 	stm_json		text		 NULL, ");
            sSql.Append(" 	grund			varchar (1000)	 NULL, ");
            sSql.Append(" 	bem			varchar (1000)	 NULL ,");
            // guid alone forms the key.
            sSql.Append("     PRIMARY KEY(guid)) ");

            return sSql.ToString();
        }



        /// <summary>
        /// Fehler
        /// </summary>
        public static String sSelCreate_sys_err()
        {
            // Builds sys_err, keyed on Guid. Txt2 is NOT NULL while Txt1 and Txt3 may be NULL, so
            // each row must carry at least its Guid and Txt2.
            StringBuilder sSql = new StringBuilder(" CREATE TABLE if not exists sys_err (  ");
            sSql.Append(" 	Guid			varchar (50)	 NOT NULL, ");
            sSql.Append(" 	Datum		datetime	 NULL, ");
            // Each text column is limited to 2500 characters.
            sSql.Append(" 	Txt1			varchar (2500)	 NULL, ");
            sSql.Append(" 	Txt2			varchar (2500)	 NOT NULL, ");
            sSql.Append(" 	Txt3		varchar (2500)	 NULL, ");
            sSql.Append("     PRIMARY KEY(Guid)) ");

            return sSql.ToString();
        }

        /// <summary>
        /// Builds Neg_ZtI_Zeit_Soll, keyed on (Fa, Pnr, Kst, Loa, GUID); these five are its only
        /// NOT NULL columns.
        /// </summary>
        public static String sSelCreate_Neg_ZtI_Zeit_Soll()
        {
            StringBuilder sSql = new StringBuilder(" CREATE TABLE if not exists Neg_ZtI_Zeit_Soll (  ");
            sSql.Append("   Fa			char (3)	 NOT NULL, ");
            sSql.Append(" 	Pnr			int		 NOT NULL, ");
            sSql.Append(" 	Kst			int		 NOT NULL, ");
            sSql.Append(" 	Loa			int		 NOT NULL, ");
            sSql.Append(" 	GUID			varchar (50)	 NOT NULL, ");
            sSql.Append(" 	Rev			int		 NULL, ");
            sSql.Append(" 	Datum			datetime	 NULL, ");
            sSql.Append(" 	Beginn			datetime	 NULL, ");
            sSql.Append(" 	Ende			datetime	 NULL, ");
            sSql.Append(" 	Pause			float		 NULL, ");
            sSql.Append(" 	Pause_Beginn		datetime	 NULL, ");
            sSql.Append(" 	Dauer			float		 NULL, ");
            // GUID_NegSoi and guid_negzerfzeit are nullable varchar(50) columns with no foreign
            // key clause, so no reference is enforced.
            sSql.Append(" 	GUID_NegSoi		varchar (50)	 NULL, ");
            sSql.Append(" 	Symbol			char (2)	 NULL, ");
            sSql.Append(" 	Korrektur		char (1)	 NULL, ");
            sSql.Append(" 	Menge			float		 NULL, ");
            sSql.Append(" 	Export			char (1)	 NULL, ");
            sSql.Append(" 	Angelegt_am		datetime	 NULL, ");
            sSql.Append(" 	Angelegt_von		varchar (100)	 NULL, ");
            sSql.Append(" 	Geaendert_am		datetime	 NULL, ");
            sSql.Append(" 	Geaendert_von		varchar (100)	 NULL, ");
            sSql.Append(" 	kstbez		varchar (100)	 NULL, ");
            sSql.Append(" 	ist		char (1)	 NULL, ");
            sSql.Append(" 	zeit_freigegeben		char (1)	 NULL, ");
            sSql.Append(" 	grund		varchar (500)	 NULL, ");
            sSql.Append(" 	guid_negzerfzeit		varchar (50)	 NULL, ");
            // Because GUID is in the key, the same Fa, Pnr, Kst and Loa combination may appear in
            // several rows with different GUID values.
            sSql.Append("     PRIMARY KEY(Fa, Pnr, Kst, Loa, GUID)) ");

            return sSql.ToString();
        }

        /// <summary>
        /// Builds kst_pnr, which holds one row per (fa, kst, pnr) triple; all three are NOT NULL.
        /// </summary>
        public static String sSelCreateKst_Pnr()
        {
            StringBuilder sSql = new StringBuilder("  CREATE TABLE if not exists kst_pnr (  ");
            sSql.Append("  	fa			char (3)	 NOT NULL, ");
            sSql.Append("  	kst			int		 NOT NULL, ");
            // pnr is a float here, the same type var_pst uses for its pnr.
            sSql.Append("  	pnr			float		 NOT NULL, ");
            sSql.Append("  	angelegt_am		datetime	 NULL, ");
            sSql.Append("  	angelegt_von		varchar (100)	 NULL, ");
            sSql.Append("  	geaendert_am		datetime	 NULL, ");
            sSql.Append("  	geaendert_von		varchar (100)	 NULL, ");
            // A repeated (fa, kst, pnr) triple is rejected by this key, so each pnr appears at
            // most once per kst within an fa.
            sSql.Append("      PRIMARY KEY (  fa,kst,pnr ));");
            return sSql.ToString();
        }

    }
}
