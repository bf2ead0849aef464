/*
 * Keeps a local SQLite file of file records and their location points, using raw SQL for writes
 * and LINQ to SQL for reads. InitDatabase deletes the file and recreates both tables, so it must
 * run before any insert or query. Every write goes through ExecuteCommand, which opens a new
 * connection, enables foreign keys, and runs a callback on one shared command inside a
 * transaction. That transaction commits only when the callback returns true. Reads go through
 * ExecuteWithDataContext, which maps rows onto FileData and LocationData through their Table and
 * Column attributes; FindFiles issues one extra query per file to attach its locations.
 */
using QuaroTia.Common;
using QuaroTia.Common.Exceptions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;

namespace QuaroTia.Models.DataBase
{
    class DBManager
    {
        /// <summary>
        /// The database lives beside the application as FileProperties.db; each call builds a fresh
        /// connection from this path, so no connection is held between calls.
        /// </summary>
        private static string DBFilePath = Path.Combine(CommonUtil.GetAppDirectoryPath(), "FileProperties.db");
        private static SQLiteConnectionStringBuilder ConnectionString = new SQLiteConnectionStringBuilder()
        {
            DataSource = DBFilePath
        };

        /// <summary>
        /// Shared primary-key name for both tables; as an integer primary key it aliases ROWID,
        /// which the LAST_INSERT_ROWID lookups rely on.
        /// </summary>
        private static string CommonId = "_id";

        private static string EnableForeignKeyCommand = @"PRAGMA foreign_keys = true";

        // TABLE FILES //////////////////////////////////////////////////////////////////

        private static string FilesTable = "files";

        private static string FilesColumnFileType = "file_type";
        private static string FilesColumnMovieType = "movie_type";
        private static string FilesColumnRecType = "rec_type";
        private static string FilesColumnCameraMode = "camera_mode";
        private static string FilesColumnRotateType = "rotate_type";
        private static string FilesColumnFileName = "file_name";
        private static string FilesColumnFilePath = "file_path";
        private static string FilesColumnFrontFileName = "front_file_name";
        private static string FilesColumnFrontFilePath = "front_file_path";
        private static string FilesColumnTitle = "title";
        private static string FilesColumnRecDate = "rec_date";
        private static string FilesColumnPlaybackDuration = "playback_duration";
        private static string FilesColumnThumb = "thumb";
        private static string FilesColumnRno = "rno_num";
        private static string FilesColumnResolution = "resolution";
        private static string FilesColumnStitchParameters = "stitch_parameters";

        /// <summary>
        /// IF NOT EXISTS makes this harmless on an existing file, though InitDatabase always
        /// deletes the file first. The front file columns allow null while the other name and path
        /// columns do not.
        /// </summary>
        private static string CreateTableFilesCommand = $@"
            CREATE TABLE IF NOT EXISTS {FilesTable}(
            {CommonId} integer primary key autoincrement, 
            {FilesColumnFileType} integer not null, 
            {FilesColumnMovieType} integer not null, 
            {FilesColumnRecType} integer not null, 
            {FilesColumnCameraMode} integer not null, 
            {FilesColumnRotateType} integer not null, 
            {FilesColumnFileName} nvarchar not null, 
            {FilesColumnFilePath} nvarchar not null, 
            {FilesColumnFrontFileName} nvarchar null, 
            {FilesColumnFrontFilePath} nvarchar null, 
            {FilesColumnTitle} nvarchar, 
            {FilesColumnRecDate} numeric, 
            {FilesColumnPlaybackDuration} real, 
            {FilesColumnThumb} blob, 
            {FilesColumnRno} integer not null, 
            {FilesColumnResolution} integer not null, 
            {FilesColumnStitchParameters} blob)
            ";

        /// <summary>
        /// Placeholders reuse the column names, so InsertFile can add parameters by the same
        /// constants; a column added here needs a matching parameter there.
        /// </summary>
        private static string InsertFilesCommand = $@"
            INSERT INTO {FilesTable}(
            {FilesColumnFileType},
            {FilesColumnMovieType},
            {FilesColumnRecType},
            {FilesColumnCameraMode},
            {FilesColumnRotateType},
            {FilesColumnFileName},
            {FilesColumnFilePath},
            {FilesColumnFrontFileName},
            {FilesColumnFrontFilePath},
            {FilesColumnTitle},
            {FilesColumnRecDate},
            {FilesColumnPlaybackDuration},
            {FilesColumnThumb},
            {FilesColumnRno},
            {FilesColumnResolution}, 
            {FilesColumnStitchParameters}) 
            VALUES (
            @{FilesColumnFileType},
            @{FilesColumnMovieType},
            @{FilesColumnRecType},
            @{FilesColumnCameraMode},
            @{FilesColumnRotateType},
            @{FilesColumnFileName},
            @{FilesColumnFilePath},
            @{FilesColumnFrontFileName},
            @{FilesColumnFrontFilePath},
            @{FilesColumnTitle},
            @{FilesColumnRecDate},
            @{FilesColumnPlaybackDuration},
            @{FilesColumnThumb},
            @{FilesColumnRno},
            @{FilesColumnResolution}, 
            @{FilesColumnStitchParameters})
            ";

        private static string DeleteFilesCommand = $@"
            DELETE FROM {FilesTable} WHERE {CommonId} = @{CommonId}
            ";

        /// <summary>
        /// LAST_INSERT_ROWID is per connection, so this returns the row InsertFile just wrote on
        /// the same command; it must run before any other insert on that connection.
        /// </summary>
        private static string LastInsertedFileCommand = $@"
            SELECT {CommonId} FROM {FilesTable} WHERE ROWID = LAST_INSERT_ROWID()
            ";

        // TABLE LOCATIONS //////////////////////////////////////////////////////////////

        private static string LocationsTable = "locations";

        private static string LocationsColumnFileId = "file_id";
        private static string LocationsColumnLat = "lat";
        private static string LocationsColumnLon = "lon";
        private static string LocationsColumnTimestamp = "timestamp";
        private static string LocationsColumnSpeed = "speed";

        /// <summary>
        /// Once foreign keys are on, file_id must name an existing files row, so locations have to
        /// be inserted after their file; InsertFiles keeps that order.
        /// </summary>
        private static string CreateTableLocationsCommand = $@"
            CREATE TABLE IF NOT EXISTS {LocationsTable}(
            {CommonId} integer primary key autoincrement, 
            {LocationsColumnFileId} integer not null, 
            {LocationsColumnLat} real, 
            {LocationsColumnLon} real, 
            {LocationsColumnTimestamp} integer, 
            {LocationsColumnSpeed} real, 
            FOREIGN KEY ({LocationsColumnFileId}) REFERENCES {FilesTable} ({CommonId}) 
            ON DELETE CASCADE)
            ";

        /// <summary>
        /// Each placeholder carries its column's name, which InsertLocation relies on when it adds
        /// parameters by the column constants.
        /// </summary>
        private static string InsertLocationsCommand = $@"
            INSERT INTO {LocationsTable}(
            {LocationsColumnFileId},
            {LocationsColumnLat},
            {LocationsColumnLon},
            {LocationsColumnTimestamp},
            {LocationsColumnSpeed}) 
            VALUES (
            @{LocationsColumnFileId},
            @{LocationsColumnLat},
            @{LocationsColumnLon},
            @{LocationsColumnTimestamp},
            @{LocationsColumnSpeed})
            ";

        private static string LastInsertedLocationCommand = $@"
            SELECT {CommonId} FROM {LocationsTable} WHERE ROWID = LAST_INSERT_ROWID()
            ";

        // PUBLIC METHODS ///////////////////////////////////////////////////////////////

        public static bool InitDatabase()
        {
            // result is never changed, so success is always reported as true; failures arrive as
            // DBException from the helpers instead.
            var result = true;

            // Order matters: the old file is removed first so the tables are built empty, and
            // files is created before locations because locations references it.
            DeleteDBFile();
            CreateTableFiles();
            CreateTableLocations();

            return result;
        }

        // PRIVATE METHODS //////////////////////////////////////////////////////////////

        private static bool ExecuteCommand(Func<SQLiteCommand, bool> func)
        {
            // Returns the callback's own verdict. False rolls back every statement it ran, and an
            // exception leaves the transaction uncommitted, so disposing it rolls back as well.
            var result = false;

            try
            {
                using (var connection = new SQLiteConnection(ConnectionString.ToString()))
                {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        // Activate foreign key, outside the transaction where the pragma has no
                        // effect, so that deleting a file also deletes its locations.
                        command.CommandText = EnableForeignKeyCommand;
                        command.ExecuteNonQuery();
                    }

                    // SQLite transactions cover the whole connection, so statements on the second
                    // command fall inside this one even though command.Transaction is never set.
                    using (var transaction = connection.BeginTransaction())
                    using (var command = connection.CreateCommand())
                    {
                        // One command object is shared by every statement in the callback, so each
                        // helper overwrites CommandText and clears the parameters of the one
                        // before.
                        result = func(command);

                        if (result)
                        {
                            transaction.Commit();
                        }
                        else
                        {
                            transaction.Rollback();
                        }
                    }

                    connection.Close();
                }
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation from InsertFiles passes through unwrapped so callers can tell it
                // from a database error; the batch was not committed, so none of it remains.
                throw ex;
            }
            catch (Exception ex)
            {
                // Every other failure, SQL or file related, becomes DBException with the original
                // as inner exception.
                throw new DBException("Failed to execute DB command.", ex);
            }

            return result;
        }

        /// <summary>
        /// Read path with no transaction. The action must finish its queries, for example with
        /// ToList, inside the callback, because the context and connection are disposed when it
        /// returns. Always returns true; failures are thrown as DBException.
        /// </summary>
        private static bool ExecuteWithDataContext(Action<DataContext> action)
        {
            try
            {
                using (var connection = new SQLiteConnection(ConnectionString.ToString()))
                {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        // Activate foreign key
                        command.CommandText = EnableForeignKeyCommand;
                        command.ExecuteNonQuery();
                    }

                    using (var context = new DataContext(connection))
                    {
                        action.Invoke(context);
                    }

                    connection.Close();
                }
            }
            catch (OperationCanceledException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new DBException("Failed to operate DB context.", ex);
            }

            return true;
        }

        /// <summary>
        /// A missing file is not an error; a file still locked elsewhere makes File.Delete throw,
        /// which becomes DBException.
        /// </summary>
        private static void DeleteDBFile()
        {
            try
            {
                // Note: if not explicitly closed,
                // SQLite DB on memory disk may excist
                // reguardless of the file has been deleted.
                SQLiteConnection.ClearAllPools();
                // Collecting and waiting for finalizers lets any undisposed SQLite objects release
                // their file handles before the delete.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                if (File.Exists(DBFilePath))
                {
                    File.Delete(DBFilePath);
                }
            }
            catch (OperationCanceledException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new DBException("Failed to delete DB file.", ex);
            }
        }

        private static void CreateTableFiles()
        {
            ExecuteCommand(command =>
            {
                command.CommandText = CreateTableFilesCommand;
                command.ExecuteNonQuery();
                return true;
            });
        }

        /// <summary>
        /// Inserts each file and then its locations in one transaction; a null or empty list
        /// returns false without touching the database. Any failed row makes the result false and
        /// rolls back the whole batch. Id values already written into the FileData and LocationData
        /// objects stay set.
        /// </summary>
        public static bool InsertFiles(List<FileData> list, CancellationToken? cToken = null)
        {
            if (list == null || list.Count <= 0)
            {
                return false;
            }

            return ExecuteCommand(command =>
            {
                var result = true;

                foreach (var data in list)
                {
                    // &= keeps looping after a failure, so later rows still run before the single
                    // rollback at the end.
                    result &= InsertFile(command, data);

                    if (data.Locations != null && data.Locations.Count > 0)
                    {
                        foreach (var location in data.Locations)
                        {
                            // The file's new Id comes from InsertFile, so it must run first; e.g.
                            // a file saved as _id 7 stamps 7 into every one of its locations.
                            location.FileId = data.Id;
                            result &= InsertLocation(command, location);
                        }
                    }

                    // Checked once per file, after its locations, so cancellation never separates
                    // a file from its locations; the throw escapes ExecuteCommand and nothing is
                    // committed.
                    cToken?.ThrowIfCancellationRequested();
                }

                return result;
            });
        }

        /// <summary>
        /// Writes one files row, then reads back its _id on the same command and stores it in
        /// data.Id. Returns false if nothing was inserted or the id lookup found no row.
        /// </summary>
        private static bool InsertFile(SQLiteCommand command, FileData data)
        {
            var result = false;

            command.CommandText = InsertFilesCommand;
            // Parameter names omit '@' and still match the @-prefixed names in the SQL. The
            // parameters of an earlier row in the same batch are cleared first.
            command.Parameters.Clear();
            command.Parameters.Add(FilesColumnFileType, DbType.Int32);
            command.Parameters.Add(FilesColumnMovieType, DbType.Int32);
            command.Parameters.Add(FilesColumnRecType, DbType.Int32);
            command.Parameters.Add(FilesColumnCameraMode, DbType.Int32);
            command.Parameters.Add(FilesColumnRotateType, DbType.Int32);
            command.Parameters.Add(FilesColumnFileName, DbType.String);
            command.Parameters.Add(FilesColumnFilePath, DbType.String);
            command.Parameters.Add(FilesColumnFrontFileName, DbType.String);
            command.Parameters.Add(FilesColumnFrontFilePath, DbType.String);
            command.Parameters.Add(FilesColumnTitle, DbType.String);
            command.Parameters.Add(FilesColumnRecDate, DbType.DateTime);
            command.Parameters.Add(FilesColumnPlaybackDuration, DbType.Int64);
            command.Parameters.Add(FilesColumnThumb, DbType.Binary);
            command.Parameters.Add(FilesColumnRno, DbType.Int32);
            command.Parameters.Add(FilesColumnResolution, DbType.Int32);
            command.Parameters.Add(FilesColumnStitchParameters, DbType.Binary);

            command.Parameters[FilesColumnFileType].Value = data.FileType;
            command.Parameters[FilesColumnMovieType].Value = data.MovieType;
            command.Parameters[FilesColumnRecType].Value = data.RecType;
            command.Parameters[FilesColumnCameraMode].Value = data.CameraMode;
            command.Parameters[FilesColumnRotateType].Value = data.RotateType;
            command.Parameters[FilesColumnFileName].Value = data.FileName;
            command.Parameters[FilesColumnFilePath].Value = data.FilePath;
            command.Parameters[FilesColumnFrontFileName].Value = data.FrontFileName;
            command.Parameters[FilesColumnFrontFilePath].Value = data.FrontFilePath;
            command.Parameters[FilesColumnTitle].Value = data.Title;
            command.Parameters[FilesColumnRecDate].Value = data.RecDate;
            command.Parameters[FilesColumnPlaybackDuration].Value = data.PlaybackDurationMillis;
            command.Parameters[FilesColumnThumb].Value = data.ThumbBin;
            command.Parameters[FilesColumnRno].Value = data.RNONumber;
            command.Parameters[FilesColumnResolution].Value = data.Resolution;
            command.Parameters[FilesColumnStitchParameters].Value = data.StitchParametersBin;

            // ExecuteNonQuery returns the affected row count, 1 for a successful single insert.
            result = command.ExecuteNonQuery() > 0;

            if (result)
            {
                command.CommandText = LastInsertedFileCommand;
                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        // The id is parsed from its text form; a value past int.MaxValue would
                        // throw and surface as DBException.
                        var id = int.Parse(reader[CommonId].ToString());
                        data.Id = id;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes all ids in one transaction; a null or empty list returns false. Any id with no
        /// matching row makes the result false and rolls back every deletion in the batch. Location
        /// rows go with their file through the cascade.
        /// </summary>
        public static bool DeleteFiles(List<int> ids)
        {
            if (ids == null || ids.Count <= 0)
            {
                return false;
            }

            return ExecuteCommand(command =>
            {
                var result = true;

                foreach (var id in ids)
                {
                    result &= DeleteFile(command, id);
                }

                return result;
            });
        }

        /// <summary>
        /// Public, but needs a command from an ExecuteCommand callback, since it opens no
        /// connection or transaction of its own; returns true only when a row was deleted.
        /// </summary>
        public static bool DeleteFile(SQLiteCommand command, int id)
        {
            command.CommandText = DeleteFilesCommand;
            command.Parameters.Clear();
            command.Parameters.Add(CommonId, DbType.Int32);

            command.Parameters[CommonId].Value = id;

            return command.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Pass -1 to any argument to skip that filter. cameraMode is only looked at when recType
        /// is not -1. cameraMode -1 then means "anything except parking", cameraMode PARKING means
        /// only parking, and any other value matches nothing.
        /// </summary>
        public static List<FileData> FindFiles(int fileType, int recType, int cameraMode)
        {
            List<FileData> result = null;

            ExecuteWithDataContext(context =>
            {
                // LINQ to SQL turns this expression into SQL, so the filter runs in SQLite rather
                // than over loaded rows. E.g. (0, -1, 5) ignores the camera mode and returns file
                // type 0 rows of every rec type.
                var query = context.GetTable<FileData>()
                    .Where(x => (fileType == -1 || x.FileType == fileType)
                    && (recType == -1 || x.RecType == recType)
                    && (recType == -1 || (cameraMode == -1 && x.CameraMode != (int)CameraMode.PARKING)
                        || (cameraMode == (int)CameraMode.PARKING && x.CameraMode == (int)CameraMode.PARKING)));

                result = query.ToList();
            });

            // Each file opens another connection through FindLocations, so n files cost n+1
            // queries; files without locations keep Locations null.
            foreach (var datum in result)
            {
                var locations = FindLocations(datum.Id);
                if (locations != null && locations.Count > 0)
                {
                    datum.Locations = locations;
                }
            }

            return result;
        }

        private static void CreateTableLocations()
        {
            ExecuteCommand(command =>
            {
                command.CommandText = CreateTableLocationsCommand;
                command.ExecuteNonQuery();
                return true;
            });
        }

        /// <summary>
        /// Adds locations for files that already exist, in one transaction. Each FileId must match
        /// a files row, or the foreign key rejects the insert and the call ends in DBException.
        /// </summary>
        public static bool InsertLocations(List<LocationData> list)
        {
            if (list == null || list.Count <= 0)
            {
                return false;
            }

            return ExecuteCommand(command =>
            {
                var result = true;

                foreach (var data in list)
                {
                    result &= InsertLocation(command, data);
                }

                return result;
            });
        }

        /// <summary>
        /// Same pattern as InsertFile: insert, then read the new _id back into data.Id on the same
        /// connection.
        /// </summary>
        private static bool InsertLocation(SQLiteCommand command, LocationData data)
        {
            var result = false;

            command.CommandText = InsertLocationsCommand;
            command.Parameters.Clear();
            command.Parameters.Add(LocationsColumnFileId, DbType.Int32);
            command.Parameters.Add(LocationsColumnLat, DbType.Double);
            command.Parameters.Add(LocationsColumnLon, DbType.Double);
            command.Parameters.Add(LocationsColumnTimestamp, DbType.DateTime);
            command.Parameters.Add(LocationsColumnSpeed, DbType.Double);

            command.Parameters[LocationsColumnFileId].Value = data.FileId;
            command.Parameters[LocationsColumnLat].Value = data.Lat;
            command.Parameters[LocationsColumnLon].Value = data.Lon;
            command.Parameters[LocationsColumnTimestamp].Value = data.TimeStamp;
            command.Parameters[LocationsColumnSpeed].Value = data.Speed;

            result = command.ExecuteNonQuery() > 0;

            if (result)
            {
                command.CommandText = LastInsertedLocationCommand;
                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        var id = int.Parse(reader[CommonId].ToString());
                        data.Id = id;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// No ORDER BY, so rows come in whatever order SQLite yields; an unknown fileId gives an
        /// empty list, not null.
        /// </summary>
        public static List<LocationData> FindLocations(int fileId)
        {
            List<LocationData> result = null;

            ExecuteWithDataContext(context =>
            {
                var query = context.GetTable<LocationData>()
                    .Where(x => x.FileId == fileId);

                result = query.ToList();
            });

            return result;
        }
    }

    /// <summary>
    /// Maps a files row for LINQ to SQL reads. InsertFile writes the same columns by hand, so a new
    /// column must be added to the table SQL, the insert SQL and InsertFile as well as here.
    /// Properties without Column, such as Thumb and StitchParameters, are views over the binary
    /// columns.
    /// </summary>
    [Table(Name = "files")]
    public class FileData
    {
        [Column(Name = "_id", IsPrimaryKey = true, CanBeNull = true)]
        public int Id { get; set; }

        [Column(Name = "file_type", DbType = "INT", CanBeNull = false)]
        public int FileType { get; set; }

        [Column(Name = "movie_type", DbType = "INT", CanBeNull = false)]
        public int MovieType { get; set; }

        [Column(Name = "rec_type", DbType = "INT", CanBeNull = false)]
        public int RecType { get; set; }

        [Column(Name = "camera_mode", DbType = "INT", CanBeNull = false)]
        public int CameraMode { get; set; }

        [Column(Name = "rotate_type", DbType = "INT", CanBeNull = false)]
        public int RotateType { get; set; }

        [Column(Name = "file_name", DbType = "NVARCHAR", CanBeNull = false)]
        public string FileName { get; set; }

        [Column(Name = "file_path", DbType = "NVARCHAR", CanBeNull = false)]
        public string FilePath { get; set; }

        [Column(Name = "front_file_name", DbType = "NVARCHAR", CanBeNull = false)]
        public string FrontFileName { get; set; }

        [Column(Name = "front_file_path", DbType = "NVARCHAR", CanBeNull = false)]
        public string FrontFilePath { get; set; }

        [Column(Name = "title", DbType = "NVARCHAR", CanBeNull = true)]
        public string Title { get; set; }

        [Column(Name = "rec_date", DbType = "DateTime", CanBeNull = true)]
        public DateTime? RecDate { get; set; }

        public string RecDateForSort
        {
            get
            {
                // yyyyMMdd keeps all eight digits, so plain string ordering matches date ordering;
                // null when no date is stored.
                return RecDate != null ? RecDate?.ToString("yyyyMMdd") : null;
            }
        }

        public string RecTimeForSort
        {
            get
            {
                // HHmmss uses the 24-hour clock, so string ordering matches time of day within one
                // date.
                return RecDate != null ? RecDate?.ToString("HHmmss") : null;
            }
        }

        [Column(Name = "playback_duration", DbType = "REAL", CanBeNull = true)]
        public long? PlaybackDurationMillis { get; set; }

        [Column(Name = "thumb", DbType = "Binary", CanBeNull = true)]
        public byte[] ThumbBin { get; set; }

        /// <summary>
        /// Each get decodes a new Bitmap from ThumbBin, so every caller owns what it receives; set
        /// stores the image in the encoded form ImageConverter produces.
        /// </summary>
        public System.Drawing.Bitmap Thumb
        {
            get
            {
                if (ThumbBin == null)
                {
                    return null;
                }

                System.Drawing.Bitmap bitmap = null;
                // GDI+ reads the stream for the bitmap's whole life, so the stream stays open.
                MemoryStream m = new MemoryStream(ThumbBin);
                bitmap = new System.Drawing.Bitmap(m);

                return bitmap;
            }

            set
            {
                if (value == null)
                {
                    ThumbBin = null;
                    return;
                }

                var converter = new System.Drawing.ImageConverter();
                var bin = (byte[])converter.ConvertTo(value, typeof(byte[]));
                ThumbBin = bin;
            }
        }

        public List<LocationData> Locations { get; set; }

        [Column(Name = "rno_num", DbType = "INT", CanBeNull = false)]
        public int RNONumber { get; set; }

        [Column(Name = "resolution", DbType = "INT", CanBeNull = false)]
        public int Resolution { get; set; }

        [Column(Name = "stitch_parameters", DbType = "Binary", CanBeNull = true)]
        public byte[] StitchParametersBin { get; set; }

        public float[] StitchParameters
        {
            get
            {
                if (StitchParametersBin == null)
                {
                    return null;
                }

                // Four bytes per float, and any remainder is ignored; e.g. 10 bytes give 2 floats
                // and the last 2 bytes are dropped.
                var parameters = new float[StitchParametersBin.Length / 4];
                for (int i = 0; i < parameters.Length; i++)
                {
                    // BitConverter uses the machine's byte order, the same one the setter writes
                    // with, so values round-trip on one machine.
                    parameters[i] = BitConverter.ToSingle(StitchParametersBin, i * 4);
                }

                // A leading NaN, or a blob shorter than 4 bytes, marks "no stitch parameters", so
                // the getter returns null.
                if (parameters.Length == 0 || float.IsNaN(parameters[0]))
                {
                    return null;
                }

                return parameters;
            }

            set
            {
                if (value == null)
                {
                    StitchParametersBin = null;
                    return;
                }

                // Each float becomes four bytes at offset i*4; e.g. 3 floats make a 12-byte blob
                // that the getter reads back as 3 floats. An empty array stores an empty blob,
                // which the getter reports as null.
                var bin = new byte[value.Length * 4];
                for (int i = 0; i < value.Length; i++)
                {
                    var array = BitConverter.GetBytes(value[i]);
                    bin[i * 4] = array[0];
                    bin[i * 4 + 1] = array[1];
                    bin[i * 4 + 2] = array[2];
                    bin[i * 4 + 3] = array[3];
                }

                StitchParametersBin = bin;
            }
        }
    }

    /// <summary>
    /// Maps a locations row; FileId ties it to FileData.Id and is stamped by InsertFiles before the
    /// insert. Lat, Lon, Speed and TimeStamp may all be null.
    /// </summary>
    [Table(Name = "locations")]
    public class LocationData
    {
        [Column(Name = "_id", IsPrimaryKey = true, CanBeNull = true)]
        public int Id { get; set; }

        [Column(Name = "file_id", DbType = "INT", CanBeNull = false)]
        public int FileId { get; set; }

        [Column(Name = "lat", DbType = "REAL", CanBeNull = true)]
        public double? Lat { get; set; }

        [Column(Name = "lon", DbType = "REAL", CanBeNull = true)]
        public double? Lon { get; set; }

        [Column(Name = "speed", DbType = "REAL", CanBeNull = true)]
        public double? Speed { get; set; }

        [Column(Name = "timestamp", DbType = "DateTime", CanBeNull = true)]
        public DateTime? TimeStamp { get; set; }
    }
}
