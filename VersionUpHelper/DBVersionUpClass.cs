/*
 * Brings an SQLite database's schema up to the newest level by reading its recorded version and
 * running every migration script newer than it. GetDBVersion looks in sqlite_master for a view
 * named v_version and, when it is present, reads its single col_version value through the LINQ to
 * SQL mapped classes at the bottom. A database without that view counts as version 0. DoVersionUp
 * then joins, in ascending order, each script whose target version is above the current one and
 * hands the combined text to one writer command. Every script ends by recreating v_version with
 * its own target number, so the version recorded after a run comes from the last script appended.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Text;

namespace DORDARIO.DzIMAGE.DzImageViewer.VersionUpHelper
{
    /// <summary>
    /// DBバージョンアップ用クラス
    /// </summary>
    public class DBVersionUpClass
    {
        #region VersionDic

        // ============================================================
        // Version 00000000 to 00100200
        // ============================================================
        /// <summary>
        /// version 00000000 → 00100200 用DDL
        /// </summary>
        private const string SQL_000000_100200 =
@"

ALTER TABLE tbl_pictures_information ADD COLUMN [col_is_trash] BOOLEAN NOT NULL DEFAULT '0';
ALTER TABLE tbl_pictures_information ADD COLUMN [col_trash_date] DATETIME;

DROP VIEW IF EXISTS v_dates_picture_status;
CREATE VIEW v_dates_picture_status AS
SELECT (CASE WHEN col_capture_date IS NULL THEN '00000000' ELSE strftime('%Y%m%d', col_capture_date) END) AS col_recent_capture_date_index,
       col_capture_date AS col_recent_capture_date,
       COUNT(*) AS col_pictures_num,
       0 AS col_delete_flag
FROM tbl_pictures_information
WHERE col_is_visible != 0 AND
      col_is_trash = 0 AND
      col_delete_flag = 0
GROUP BY col_recent_capture_date_index;

DROP VIEW IF EXISTS v_patients_picture_status;
CREATE VIEW v_patients_picture_status AS
SELECT a.col_code AS col_code,
       a.col_family_name AS col_family_name,
       a.col_first_name AS col_first_name,
       a.col_family_name_kana AS col_family_name_kana,
       a.col_first_name_kana AS col_first_name_kana,
       IFNULL(b.col_pictures_num, 0) AS col_pictures_num,
       b.col_capture_date AS col_recent_capture_date,
       0 AS col_delete_flag
FROM tbl_patients_information AS a
LEFT JOIN (SELECT col_patient_code,
           COUNT(*) AS col_pictures_num,
           MAX(col_capture_date),
           col_capture_date
           FROM tbl_pictures_information
           WHERE col_patient_code IS NOT NULL AND
                 col_is_visible != 0 AND
                 col_is_trash = 0 AND
                 col_delete_flag = 0
           GROUP BY col_patient_code) AS b ON a.col_code = b.col_patient_code
WHERE a.col_is_visible != 0 AND a.col_delete_flag = 0
UNION ALL
SELECT null,
       null,
       null,
       null,
       null,
       a.col_pictures_num,
       a.col_capture_date,
       0
FROM (SELECT COUNT(*) AS col_pictures_num,
             MAX(col_capture_date),
             col_capture_date
      FROM tbl_pictures_information
      WHERE col_patient_code IS NULL AND
            col_is_visible != 0 AND
            col_is_trash = 0 AND
            col_delete_flag = 0) AS a
WHERE a.col_pictures_num > 0;

DROP VIEW IF EXISTS v_pictures_information;
CREATE VIEW v_pictures_information AS
SELECT a.id AS id,
       a.col_doctor_code AS col_doctor_code,
       a.col_patient_code AS col_patient_code,
       a.col_capture_date AS col_capture_date,
       a.col_orientation AS col_orientation,
       a.col_pixel_length_numerator AS col_pixel_length_numerator,
       a.col_pixel_length_demoninator AS col_pixel_length_demoninator,
       a.col_pixel_length AS col_pixel_length,
       a.col_parts_detail_id AS col_parts_detail_id,
       a.col_category_code AS col_category_code,
       a.col_issue_size_width AS col_issue_size_width,
       a.col_issue_size_height AS col_issue_size_height,
       a.col_comment AS col_comment,
       a.col_remark AS col_remark,
       a.col_file_physical_name AS col_file_physical_name,
       a.col_is_movie AS col_is_movie,
       a.col_is_marked AS col_is_marked,
       b.col_family_name AS col_family_name,
       b.col_first_name AS col_first_name,
       b.col_family_name_kana AS col_family_name_kana,
       b.col_first_name_kana AS col_first_name_kana,
       b.col_gender_flag AS col_gender_flag,
       b.col_birth_date AS col_birth_date,
       b.col_remark AS col_patient_remark,
       b.col_gender AS col_gender,
       IFNULL(c.id, null) AS col_parts_id,
       IFNULL(c.col_name, null) AS col_parts_name,
       IFNULL(d.col_name, null) AS col_parts_detail_name,
       IFNULL(e.col_name, null) AS col_category_name,
       CASE
         WHEN b.col_birth_date IS NULL THEN null
         WHEN a.col_capture_date IS NULL THEN null
         WHEN b.col_birth_date > a.col_capture_date THEN null
         ELSE (strftime('%Y%m%d', a.col_capture_date) - strftime('%Y%m%d', b.col_birth_date)) / 10000
       END AS col_age,
       CASE
         WHEN b.col_family_name IS NULL AND b.col_first_name IS NULL THEN NULL
         ELSE IFNULL(b.col_family_name, '') || ' ' || IFNULL(b.col_first_name, '')
       END AS col_full_name,
       0 AS col_delete_flag
FROM tbl_pictures_information AS a
LEFT JOIN v_patients_information AS b ON a.col_patient_code = b.col_code AND
                                         b.col_delete_flag = 0
LEFT JOIN tbl_parts_detail_masters AS d ON a.col_parts_detail_id = d.id AND
                                           d.col_delete_flag = 0
LEFT JOIN tbl_parts_masters AS c ON d.col_parts_id = c.id
LEFT JOIN tbl_category_masters AS e ON a.col_category_code = e.col_code AND
                                       e.col_change_classification <> 1 AND
                                       e.col_delete_flag = 0
WHERE a.col_is_visible != 0 AND
      a.col_is_trash = 0 AND
      a.col_delete_flag = 0;

DROP VIEW IF EXISTS v_pictures_information_trash;
CREATE VIEW v_pictures_information_trash AS
SELECT a.id AS id,
       a.col_patient_code AS col_patient_code,
       a.col_capture_date AS col_capture_date,
       a.col_file_physical_name AS col_file_physical_name,
       a.col_is_movie AS col_is_movie,
       a.col_is_marked AS col_is_marked,
       a.col_trash_date AS col_trash_date,
       CASE
         WHEN b.col_family_name IS NULL AND b.col_first_name IS NULL THEN NULL
         ELSE IFNULL(b.col_family_name, '') || ' ' || IFNULL(b.col_first_name, '')
       END AS col_full_name,
       a.col_patient_code IS NULL AS col_patient_code_is_null,
       0 AS col_delete_flag
FROM tbl_pictures_information AS a
LEFT JOIN v_patients_information AS b ON a.col_patient_code = b.col_code AND
                                         b.col_delete_flag = 0
WHERE a.col_is_visible != 0 AND
      a.col_is_trash != 0 AND
      a.col_delete_flag = 0;

DROP VIEW IF EXISTS v_version;
CREATE VIEW v_version AS SELECT 100200 AS col_version;

";

        // ============================================================
        // Version 00100200 to 00100201
        // ============================================================
        /// <summary>
        /// version 00100200 → 00100201 用DDL
        /// </summary>
        private const string SQL_100200_100201 =
@"

ALTER TABLE tbl_parts_masters ADD COLUMN [col_name_en] TEXT NOT NULL DEFAULT '';
UPDATE tbl_parts_masters SET col_name_en = 'Head and neck' WHERE id = 1;
UPDATE tbl_parts_masters SET col_name_en = 'Face' WHERE id = 2;
UPDATE tbl_parts_masters SET col_name_en = 'Upper limb' WHERE id = 3;
UPDATE tbl_parts_masters SET col_name_en = 'Hand' WHERE id = 4;
UPDATE tbl_parts_masters SET col_name_en = 'Trunk' WHERE id = 5;
UPDATE tbl_parts_masters SET col_name_en = 'Genital area' WHERE id = 6;
UPDATE tbl_parts_masters SET col_name_en = 'Lower limb' WHERE id = 7;
UPDATE tbl_parts_masters SET col_name_en = 'Foot' WHERE id = 8;

ALTER TABLE tbl_parts_detail_masters ADD COLUMN [col_name_en] TEXT NOT NULL DEFAULT '';
UPDATE tbl_parts_detail_masters SET col_name_en = 'Head' WHERE id = 1;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Vertex' WHERE id = 2;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right vertex' WHERE id = 3;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left vertex' WHERE id = 4;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Forehead' WHERE id = 5;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right forehead' WHERE id = 6;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left forehead' WHERE id = 7;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Occiput' WHERE id = 8;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right occiput' WHERE id = 9;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left occiput' WHERE id = 10;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right temporal region' WHERE id = 11;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left temporal region' WHERE id = 12;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Neck' WHERE id = 13;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Anterior neck' WHERE id = 14;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Posterior neck' WHERE id = 15;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Glabella' WHERE id = 16;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right upper eyelid' WHERE id = 17;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left upper eyelid' WHERE id = 18;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right lower eyelid' WHERE id = 19;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left lower eyelid' WHERE id = 20;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right inner canthus' WHERE id = 21;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left inner canthus' WHERE id = 22;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right outer canthus' WHERE id = 23;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left outer canthus' WHERE id = 24;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right temple' WHERE id = 25;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left temple' WHERE id = 26;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Nasal root' WHERE id = 27;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right nasal root' WHERE id = 28;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left nasal root' WHERE id = 29;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Nasal dorsum' WHERE id = 30;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right nasal dorsum' WHERE id = 31;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left nasal dorsum' WHERE id = 32;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Nasal apex' WHERE id = 33;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right ala' WHERE id = 34;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left ala' WHERE id = 35;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right nasolabial sulcus' WHERE id = 36;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left nasolabial sulcus' WHERE id = 37;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Upper lip' WHERE id = 38;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right upper lip' WHERE id = 39;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left upper lip' WHERE id = 40;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Lower lip' WHERE id = 41;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right lower lip' WHERE id = 42;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left lower lip' WHERE id = 43;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right cheek' WHERE id = 44;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left cheek' WHERE id = 45;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right auricle' WHERE id = 46;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right anterior ear' WHERE id = 47;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right posterior ear' WHERE id = 48;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left auricle' WHERE id = 49;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left anterior ear' WHERE id = 50;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left posterior ear' WHERE id = 51;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right upper arm' WHERE id = 52;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left upper arm' WHERE id = 53;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right elbow' WHERE id = 54;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left elbow' WHERE id = 55;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right forearm' WHERE id = 56;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left forearm' WHERE id = 57;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right thumb' WHERE id = 58;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left thumb' WHERE id = 59;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right index finger' WHERE id = 60;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left index finger' WHERE id = 61;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right middle finger' WHERE id = 62;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left middle finger' WHERE id = 63;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right ring finger' WHERE id = 64;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left ring finger' WHERE id = 65;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right little finger' WHERE id = 66;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left little finger' WHERE id = 67;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right wrist' WHERE id = 68;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left wrist' WHERE id = 69;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Back of right hand' WHERE id = 70;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Back of left hand' WHERE id = 71;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right palm' WHERE id = 72;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left palm' WHERE id = 73;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Breast' WHERE id = 74;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right breast' WHERE id = 75;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left breast' WHERE id = 76;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Back' WHERE id = 77;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right back' WHERE id = 78;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left back' WHERE id = 79;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right shoulder' WHERE id = 80;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left shoulder' WHERE id = 81;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Abdomen' WHERE id = 82;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right upper abdomen' WHERE id = 83;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left upper abdomen' WHERE id = 84;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right lateral region' WHERE id = 85;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left lateral region' WHERE id = 86;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Lower abdomen' WHERE id = 87;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right lower abdomen' WHERE id = 88;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left lower abdomen' WHERE id = 89;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Lower back' WHERE id = 90;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right lower back' WHERE id = 91;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left lower back' WHERE id = 92;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Female genital region' WHERE id = 93;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Glans' WHERE id = 94;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Penis' WHERE id = 95;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Scrotum' WHERE id = 96;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Vulva' WHERE id = 97;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Clitoris' WHERE id = 98;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Vagina' WHERE id = 99;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Perianal area' WHERE id = 100;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Anus' WHERE id = 101;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right thigh' WHERE id = 102;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left thigh' WHERE id = 103;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right knee' WHERE id = 104;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left knee' WHERE id = 105;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right lower leg' WHERE id = 106;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left lower leg' WHERE id = 107;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right 1st toe' WHERE id = 108;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left 1st toe' WHERE id = 109;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right 2nd toe' WHERE id = 110;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left 2nd toe' WHERE id = 111;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right 3rd toe' WHERE id = 112;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left 3rd toe' WHERE id = 113;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right 4th toe' WHERE id = 114;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left 4th toe' WHERE id = 115;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right 5th toe' WHERE id = 116;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left 5th toe' WHERE id = 117;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right ankle' WHERE id = 118;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left ankle' WHERE id = 119;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right dorsum of foot' WHERE id = 120;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left dorsum of foot' WHERE id = 121;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right sole' WHERE id = 122;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left sole' WHERE id = 123;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right heel' WHERE id = 124;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left heel' WHERE id = 125;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right neck' WHERE id = 126;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left neck' WHERE id = 127;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right upper lip' WHERE id = 128;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left upper lip' WHERE id = 129;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right lip' WHERE id = 130;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left lip' WHERE id = 131;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Philtrum' WHERE id = 132;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right eyebrow' WHERE id = 133;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left eyebrow' WHERE id = 134;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right mandible' WHERE id = 135;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left mandible' WHERE id = 136;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Mandible' WHERE id = 137;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Buttocks' WHERE id = 138;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right buttock' WHERE id = 139;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left buttock' WHERE id = 140;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right clavicle' WHERE id = 141;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left clavicle' WHERE id = 142;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right armpit' WHERE id = 143;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left armpit' WHERE id = 144;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right groin' WHERE id = 145;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left groin' WHERE id = 146;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Palm' WHERE id = 147;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Back of hand' WHERE id = 148;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Forehead' WHERE id = 149;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Right forehead' WHERE id = 150;
UPDATE tbl_parts_detail_masters SET col_name_en = 'Left forehead' WHERE id = 151;
INSERT INTO tbl_parts_detail_masters (id, col_parts_id, col_name, col_name_en, col_order_number) VALUES (152, 5, '前胸', 'Anterior chest', 29);
INSERT INTO tbl_parts_detail_masters (id, col_parts_id, col_name, col_name_en, col_order_number) VALUES (153, 2, '右傍鼻背', 'Right dorsum nasi', 49);
INSERT INTO tbl_parts_detail_masters (id, col_parts_id, col_name, col_name_en, col_order_number) VALUES (154, 2, '左傍鼻背', 'Left dorsum nasi', 50);
INSERT INTO tbl_parts_detail_masters (id, col_parts_id, col_name, col_name_en, col_order_number) VALUES (155, 7, '右膝窩', 'Right popliteal fossa', 7);
INSERT INTO tbl_parts_detail_masters (id, col_parts_id, col_name, col_name_en, col_order_number) VALUES (156, 7, '左膝窩', 'Left popliteal fossa', 8);
INSERT INTO tbl_parts_detail_masters (id, col_parts_id, col_name, col_name_en, col_order_number) VALUES (157, 2, '右口角', 'Right corner of mouth', 51);
INSERT INTO tbl_parts_detail_masters (id, col_parts_id, col_name, col_name_en, col_order_number) VALUES (158, 2, '左口角', 'Left corner of mouth', 52);

DROP VIEW IF EXISTS v_pictures_information;
CREATE VIEW v_pictures_information AS
SELECT a.id AS id,
       a.col_doctor_code AS col_doctor_code,
       a.col_patient_code AS col_patient_code,
       a.col_capture_date AS col_capture_date,
       a.col_orientation AS col_orientation,
       a.col_pixel_length_numerator AS col_pixel_length_numerator,
       a.col_pixel_length_demoninator AS col_pixel_length_demoninator,
       a.col_pixel_length AS col_pixel_length,
       a.col_parts_detail_id AS col_parts_detail_id,
       a.col_category_code AS col_category_code,
       a.col_issue_size_width AS col_issue_size_width,
       a.col_issue_size_height AS col_issue_size_height,
       a.col_comment AS col_comment,
       a.col_remark AS col_remark,
       a.col_file_physical_name AS col_file_physical_name,
       a.col_is_movie AS col_is_movie,
       a.col_is_marked AS col_is_marked,
       b.col_family_name AS col_family_name,
       b.col_first_name AS col_first_name,
       b.col_family_name_kana AS col_family_name_kana,
       b.col_first_name_kana AS col_first_name_kana,
       b.col_gender_flag AS col_gender_flag,
       b.col_birth_date AS col_birth_date,
       b.col_remark AS col_patient_remark,
       b.col_gender AS col_gender,
       IFNULL(c.id, null) AS col_parts_id,
       IFNULL(c.col_name, null) AS col_parts_name,
       IFNULL(c.col_name_en, null) AS col_parts_name_en,
       IFNULL(d.col_name, null) AS col_parts_detail_name,
       IFNULL(d.col_name_en, null) AS col_parts_detail_name_en,
       IFNULL(e.col_name, null) AS col_category_name,
       CASE
         WHEN b.col_birth_date IS NULL THEN null
         WHEN a.col_capture_date IS NULL THEN null
         WHEN b.col_birth_date > a.col_capture_date THEN null
         ELSE (strftime('%Y%m%d', a.col_capture_date) - strftime('%Y%m%d', b.col_birth_date)) / 10000
       END AS col_age,
       CASE
         WHEN b.col_family_name IS NULL AND b.col_first_name IS NULL THEN NULL
         ELSE IFNULL(b.col_family_name, '') || ' ' || IFNULL(b.col_first_name, '')
       END AS col_full_name,
       CASE
         WHEN b.col_family_name IS NULL AND b.col_first_name IS NULL THEN NULL
         ELSE IFNULL(b.col_first_name, '') || ' ' || IFNULL(b.col_family_name, '')
       END AS col_full_name_en,
       0 AS col_delete_flag
FROM tbl_pictures_information AS a
LEFT JOIN v_patients_information AS b ON a.col_patient_code = b.col_code AND
                                         b.col_delete_flag = 0
LEFT JOIN tbl_parts_detail_masters AS d ON a.col_parts_detail_id = d.id AND
                                           d.col_delete_flag = 0
LEFT JOIN tbl_parts_masters AS c ON d.col_parts_id = c.id
LEFT JOIN tbl_category_masters AS e ON a.col_category_code = e.col_code AND
                                       e.col_change_classification <> 1 AND
                                       e.col_delete_flag = 0
WHERE a.col_is_visible != 0 AND
      a.col_is_trash = 0 AND
      a.col_delete_flag = 0;

DROP VIEW IF EXISTS v_pictures_information_trash;
CREATE VIEW v_pictures_information_trash AS
SELECT a.id AS id,
       a.col_patient_code AS col_patient_code,
       a.col_capture_date AS col_capture_date,
       a.col_file_physical_name AS col_file_physical_name,
       a.col_is_movie AS col_is_movie,
       a.col_is_marked AS col_is_marked,
       a.col_trash_date AS col_trash_date,
       CASE
         WHEN b.col_family_name IS NULL AND b.col_first_name IS NULL THEN NULL
         ELSE IFNULL(b.col_family_name, '') || ' ' || IFNULL(b.col_first_name, '')
       END AS col_full_name,
       CASE
         WHEN b.col_family_name IS NULL AND b.col_first_name IS NULL THEN NULL
         ELSE IFNULL(b.col_first_name, '') || ' ' || IFNULL(b.col_family_name, '')
       END AS col_full_name_en,
       a.col_patient_code IS NULL AS col_patient_code_is_null,
       0 AS col_delete_flag
FROM tbl_pictures_information AS a
LEFT JOIN v_patients_information AS b ON a.col_patient_code = b.col_code AND
                                         b.col_delete_flag = 0
WHERE a.col_is_visible != 0 AND
      a.col_is_trash != 0 AND
      a.col_delete_flag = 0;

DROP VIEW IF EXISTS v_version;
CREATE VIEW v_version AS SELECT 100201 AS col_version;

";

        // ============================================================
        // Version 00100201 to 00100202
        // ============================================================
        /// <summary>
        /// version 00100201 → 00100202 用DDL
        /// </summary>
        private const string SQL_100201_100202 =
@"

DROP VIEW IF EXISTS v_patients_information;
CREATE VIEW v_patients_information AS
SELECT id,
       col_code,
       col_family_name,
       col_first_name,
       col_family_name_kana,
       col_first_name_kana,
       col_gender_flag,
       col_birth_date,
       col_remark,
       CASE col_gender_flag
         WHEN 0 THEN '男性'
         WHEN 1 THEN '女性'
         ELSE null
       END AS col_gender,
       CASE col_gender_flag
         WHEN 0 THEN 'Male'
         WHEN 1 THEN 'Female'
         ELSE null
       END AS col_gender_en,
       0 AS col_delete_flag
FROM tbl_patients_information
WHERE col_is_visible != 0 AND 
      col_delete_flag = 0;

DROP VIEW IF EXISTS v_pictures_information;
CREATE VIEW v_pictures_information AS
SELECT a.id AS id,
       a.col_doctor_code AS col_doctor_code,
       a.col_patient_code AS col_patient_code,
       a.col_capture_date AS col_capture_date,
       a.col_orientation AS col_orientation,
       a.col_pixel_length_numerator AS col_pixel_length_numerator,
       a.col_pixel_length_demoninator AS col_pixel_length_demoninator,
       a.col_pixel_length AS col_pixel_length,
       a.col_parts_detail_id AS col_parts_detail_id,
       a.col_category_code AS col_category_code,
       a.col_issue_size_width AS col_issue_size_width,
       a.col_issue_size_height AS col_issue_size_height,
       a.col_comment AS col_comment,
       a.col_remark AS col_remark,
       a.col_file_physical_name AS col_file_physical_name,
       a.col_is_movie AS col_is_movie,
       a.col_is_marked AS col_is_marked,
       b.col_family_name AS col_family_name,
       b.col_first_name AS col_first_name,
       b.col_family_name_kana AS col_family_name_kana,
       b.col_first_name_kana AS col_first_name_kana,
       b.col_gender_flag AS col_gender_flag,
       b.col_birth_date AS col_birth_date,
       b.col_remark AS col_patient_remark,
       b.col_gender AS col_gender,
       b.col_gender_en AS col_gender_en,
       IFNULL(c.id, null) AS col_parts_id,
       IFNULL(c.col_name, null) AS col_parts_name,
       IFNULL(c.col_name_en, null) AS col_parts_name_en,
       IFNULL(d.col_name, null) AS col_parts_detail_name,
       IFNULL(d.col_name_en, null) AS col_parts_detail_name_en,
       IFNULL(e.col_name, null) AS col_category_name,
       CASE
         WHEN b.col_birth_date IS NULL THEN null
         WHEN a.col_capture_date IS NULL THEN null
         WHEN b.col_birth_date > a.col_capture_date THEN null
         ELSE (strftime('%Y%m%d', a.col_capture_date) - strftime('%Y%m%d', b.col_birth_date)) / 10000
       END AS col_age,
       CASE
         WHEN b.col_family_name IS NULL AND b.col_first_name IS NULL THEN NULL
         ELSE IFNULL(b.col_family_name, '') || ' ' || IFNULL(b.col_first_name, '')
       END AS col_full_name,
       CASE
         WHEN b.col_family_name IS NULL AND b.col_first_name IS NULL THEN NULL
         ELSE IFNULL(b.col_first_name, '') || ' ' || IFNULL(b.col_family_name, '')
       END AS col_full_name_en,
       0 AS col_delete_flag
FROM tbl_pictures_information AS a
LEFT JOIN v_patients_information AS b ON a.col_patient_code = b.col_code AND
                                         b.col_delete_flag = 0
LEFT JOIN tbl_parts_detail_masters AS d ON a.col_parts_detail_id = d.id AND
                                           d.col_delete_flag = 0
LEFT JOIN tbl_parts_masters AS c ON d.col_parts_id = c.id
LEFT JOIN tbl_category_masters AS e ON a.col_category_code = e.col_code AND
                                       e.col_change_classification <> 1 AND
                                       e.col_delete_flag = 0
WHERE a.col_is_visible != 0 AND
      a.col_is_trash = 0 AND
      a.col_delete_flag = 0;

ALTER TABLE tbl_pictures_information ADD COLUMN [col_is_delete_checked] BOOLEAN NOT NULL DEFAULT '0';

DROP VIEW IF EXISTS v_version;
CREATE VIEW v_version AS SELECT 100202 AS col_version;

";

        // ============================================================
        // Version 00100202 to 00100300
        // ============================================================
        /// <summary>
        /// version 00100202 → 00100300 用DDL
        /// </summary>
        private const string SQL_100202_100300 =
@"

ALTER TABLE tbl_pictures_information ADD COLUMN [col_category_name_en] TEXT;

DROP VIEW IF EXISTS v_pictures_information;
CREATE VIEW v_pictures_information AS
SELECT a.id AS id,
       a.col_doctor_code AS col_doctor_code,
       a.col_patient_code AS col_patient_code,
       a.col_capture_date AS col_capture_date,
       a.col_orientation AS col_orientation,
       a.col_pixel_length_numerator AS col_pixel_length_numerator,
       a.col_pixel_length_demoninator AS col_pixel_length_demoninator,
       a.col_pixel_length AS col_pixel_length,
       a.col_parts_detail_id AS col_parts_detail_id,
       a.col_category_code AS col_category_code,
       a.col_issue_size_width AS col_issue_size_width,
       a.col_issue_size_height AS col_issue_size_height,
       a.col_comment AS col_comment,
       a.col_remark AS col_remark,
       a.col_file_physical_name AS col_file_physical_name,
       a.col_is_movie AS col_is_movie,
       a.col_is_marked AS col_is_marked,
       a.col_category_name_en AS col_category_name_en,
       b.col_family_name AS col_family_name,
       b.col_first_name AS col_first_name,
       b.col_family_name_kana AS col_family_name_kana,
       b.col_first_name_kana AS col_first_name_kana,
       b.col_gender_flag AS col_gender_flag,
       b.col_birth_date AS col_birth_date,
       b.col_remark AS col_patient_remark,
       b.col_gender AS col_gender,
       b.col_gender_en AS col_gender_en,
       IFNULL(c.id, null) AS col_parts_id,
       IFNULL(c.col_name, null) AS col_parts_name,
       IFNULL(c.col_name_en, null) AS col_parts_name_en,
       IFNULL(d.col_name, null) AS col_parts_detail_name,
       IFNULL(d.col_name_en, null) AS col_parts_detail_name_en,
       IFNULL(e.col_name, null) AS col_category_name,
       CASE
         WHEN b.col_birth_date IS NULL THEN null
         WHEN a.col_capture_date IS NULL THEN null
         WHEN b.col_birth_date > a.col_capture_date THEN null
         ELSE (strftime('%Y%m%d', a.col_capture_date) - strftime('%Y%m%d', b.col_birth_date)) / 10000
       END AS col_age,
       CASE
         WHEN b.col_family_name IS NULL AND b.col_first_name IS NULL THEN NULL
         ELSE IFNULL(b.col_family_name, '') || ' ' || IFNULL(b.col_first_name, '')
       END AS col_full_name,
       CASE
         WHEN b.col_family_name IS NULL AND b.col_first_name IS NULL THEN NULL
         ELSE IFNULL(b.col_first_name, '') || ' ' || IFNULL(b.col_family_name, '')
       END AS col_full_name_en,
       0 AS col_delete_flag
FROM tbl_pictures_information AS a
LEFT JOIN v_patients_information AS b ON a.col_patient_code = b.col_code AND
                                         b.col_delete_flag = 0
LEFT JOIN tbl_parts_detail_masters AS d ON a.col_parts_detail_id = d.id AND
                                           d.col_delete_flag = 0
LEFT JOIN tbl_parts_masters AS c ON d.col_parts_id = c.id
LEFT JOIN tbl_category_masters AS e ON a.col_category_code = e.col_code AND
                                       e.col_change_classification <> 1 AND
                                       e.col_delete_flag = 0
WHERE a.col_is_visible != 0 AND
      a.col_is_trash = 0 AND
      a.col_delete_flag = 0;

DROP VIEW IF EXISTS v_version;
CREATE VIEW v_version AS SELECT 100300 AS col_version;

";

        // ============================================================
        // Version 00100300 to 00100400
        // ============================================================
        /// <summary>
        /// version 00100300 → 00100400 用DDL
        /// </summary>
        private const string SQL_100300_100400 =
@"

ALTER TABLE tbl_pictures_information ADD COLUMN [col_parts_name_text] TEXT;
ALTER TABLE tbl_search_histories ADD COLUMN [col_parts_name_text] TEXT;

DROP VIEW IF EXISTS v_pictures_information;
CREATE VIEW v_pictures_information AS
SELECT a.id AS id,
       a.col_doctor_code AS col_doctor_code,
       a.col_patient_code AS col_patient_code,
       a.col_capture_date AS col_capture_date,
       a.col_orientation AS col_orientation,
       a.col_pixel_length_numerator AS col_pixel_length_numerator,
       a.col_pixel_length_demoninator AS col_pixel_length_demoninator,
       a.col_pixel_length AS col_pixel_length,
       a.col_parts_detail_id AS col_parts_detail_id,
       a.col_category_code AS col_category_code,
       a.col_issue_size_width AS col_issue_size_width,
       a.col_issue_size_height AS col_issue_size_height,
       a.col_comment AS col_comment,
       a.col_remark AS col_remark,
       a.col_file_physical_name AS col_file_physical_name,
       a.col_is_movie AS col_is_movie,
       a.col_is_marked AS col_is_marked,
       a.col_category_name_en AS col_category_name_en,
       a.col_parts_name_text AS col_parts_name_text,
       b.col_family_name AS col_family_name,
       b.col_first_name AS col_first_name,
       b.col_family_name_kana AS col_family_name_kana,
       b.col_first_name_kana AS col_first_name_kana,
       b.col_gender_flag AS col_gender_flag,
       b.col_birth_date AS col_birth_date,
       b.col_remark AS col_patient_remark,
       b.col_gender AS col_gender,
       b.col_gender_en AS col_gender_en,
       IFNULL(c.id, null) AS col_parts_id,
       IFNULL(c.col_name, null) AS col_parts_name,
       IFNULL(c.col_name_en, null) AS col_parts_name_en,
       IFNULL(d.col_name, null) AS col_parts_detail_name,
       IFNULL(d.col_name_en, null) AS col_parts_detail_name_en,
       IFNULL(e.col_name, null) AS col_category_name,
       CASE
         WHEN b.col_birth_date IS NULL THEN null
         WHEN a.col_capture_date IS NULL THEN null
         WHEN b.col_birth_date > a.col_capture_date THEN null
         ELSE (strftime('%Y%m%d', a.col_capture_date) - strftime('%Y%m%d', b.col_birth_date)) / 10000
       END AS col_age,
       CASE
         WHEN b.col_family_name IS NULL AND b.col_first_name IS NULL THEN NULL
         ELSE IFNULL(b.col_family_name, '') || ' ' || IFNULL(b.col_first_name, '')
       END AS col_full_name,
       CASE
         WHEN b.col_family_name IS NULL AND b.col_first_name IS NULL THEN NULL
         ELSE IFNULL(b.col_first_name, '') || ' ' || IFNULL(b.col_family_name, '')
       END AS col_full_name_en,
       0 AS col_delete_flag
FROM tbl_pictures_information AS a
LEFT JOIN v_patients_information AS b ON a.col_patient_code = b.col_code AND
                                         b.col_delete_flag = 0
LEFT JOIN tbl_parts_detail_masters AS d ON a.col_parts_detail_id = d.id AND
                                           d.col_delete_flag = 0
LEFT JOIN tbl_parts_masters AS c ON d.col_parts_id = c.id
LEFT JOIN tbl_category_masters AS e ON a.col_category_code = e.col_code AND
                                       e.col_change_classification <> 1 AND
                                       e.col_delete_flag = 0
WHERE a.col_is_visible != 0 AND
      a.col_is_trash = 0 AND
      a.col_delete_flag = 0;

DROP VIEW IF EXISTS v_version;
CREATE VIEW v_version AS SELECT 100400 AS col_version;

";

        // ============================================================
        // Version 00100400 to 00100401
        // ============================================================

        /// <summary>
        /// version 00100400 → 00100401 用DDL
        /// </summary>
        private const string SQL_100400_100401 =
@"

CREATE TABLE [tbl_picture_markings] (
[id] INTEGER PRIMARY KEY AUTOINCREMENT,
[col_picture_id] INT NOT NULL REFERENCES [tbl_pictures_information]([id]),
[col_object_json] TEXT NOT NULL,
[col_created_at] DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
[col_updated_at] DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
[col_last_modified_user_id] INT NOT NULL DEFAULT '1' REFERENCES [tbl_users]([id]),
[col_delete_flag] BOOLEAN NOT NULL DEFAULT '0'
);

DROP VIEW IF EXISTS v_version;
CREATE VIEW v_version AS SELECT 100401 AS col_version;

";

        #endregion


        #region ResourceAccessMethod

        /// <summary>
        /// Returns false when the version cannot be read. Returns true without touching the
        /// database when nothing is pending. Otherwise it returns whatever the writer's DoWrite
        /// reports for the combined script. The six checks below are independent ifs, not else-ifs,
        /// so a database several steps behind receives every intermediate script. Each later script
        /// relies on columns or views that the earlier ones create.
        /// </summary>
        public bool DoVersionUp()
        {
            // DBのバージョンを取得
            int ver = GetDBVersion();
            // GetDBVersion signals a failed read only with -1. An existing database at version 0,
            // which has no v_version view, therefore continues past this check and gets all six
            // scripts.
            if (ver < 0)
            {
                // Nothing is executed in this case; the caller only sees false and the schema
                // stays as it was.
                return false;
            }

            // DBのバージョンに応じてバージョンアップ用SQL文を結合
            StringBuilder builder = new StringBuilder();
            // Worked example: a database reporting 100201 fails the first two tests and passes the
            // remaining four. It receives the 100201→100202, 100202→100300, 100300→100400 and
            // 100400→100401 scripts in that order. A database reporting 100401 or higher passes
            // none and returns at the empty-builder check. The values are compared as plain
            // integers, the same form each script writes into v_version.
            if (ver < 100200)
            {
                // First step: adds the col_is_trash flag (default 0) and col_trash_date to
                // tbl_pictures_information. It then recreates the date, patient and picture views
                // so they skip rows whose trash flag is set, and creates
                // v_pictures_information_trash, which lists only flagged rows. In the patient
                // status view, pictures with no patient code are gathered into one extra row with
                // null name fields. That row is emitted only when its count is above zero. Every
                // later picture view filters on col_is_trash, so this step must run first.
                builder.Append(DBVersionUpClass.SQL_000000_100200);
            }
            // Also taken by a version-0 database right after the first script. In that first
            // script, the date view groups pictures per capture day and puts those with no capture
            // date under the index 00000000. The patient status subqueries pair
            // MAX(col_capture_date) with the bare col_capture_date column. In SQLite this makes
            // the bare column come from the row holding the maximum, so col_recent_capture_date is
            // the latest capture date.
            if (ver < 100201)
            {
                // Second step: adds col_name_en (default empty text) to the parts and parts-detail
                // master tables and fills it row by row by id (parts 1–8, details 1–151). It
                // inserts detail rows 152–158 with explicit ids and recreates both picture views
                // with English part names. It also adds col_full_name_en, which puts the first
                // name before the family name; col_full_name puts the family name first. ADD
                // COLUMN and explicit-id INSERT fail in SQLite when run twice, so the version gate
                // is what limits this script to one run.
                builder.Append(DBVersionUpClass.SQL_100200_100201);
            }
            // Reached by versions up to 100201. The script added here selects the col_name_en
            // columns and repeats the col_full_name_en expression introduced by the previous step,
            // so it depends on that step having run.
            if (ver < 100202)
            {
                // Third step: recreates v_patients_information with col_gender_en, which maps
                // col_gender_flag 0 and 1 to English labels and any other value, including null,
                // to null. It then rebuilds v_pictures_information to pass that column through,
                // and finally adds col_is_delete_checked (default 0) to the pictures table. The
                // picture view is recreated after the patient view because it selects
                // b.col_gender_en from it.
                builder.Append(DBVersionUpClass.SQL_100201_100202);
            }
            // Reached by versions up to 100202. From here on, each script repeats the full
            // v_pictures_information definition with one more column instead of altering it.
            // SQLite has no ALTER VIEW, so a changed view must be dropped and created again.
            if (ver < 100300)
            {
                // Fourth step: adds a nullable col_category_name_en text column to
                // tbl_pictures_information and exposes it in v_pictures_information. In that view,
                // col_age formats the capture and birth dates as eight-digit year-month-day
                // numbers, subtracts them and integer-divides by 10000. When the capture month-day
                // is earlier than the birth month-day, the difference falls short of the next
                // multiple of 10000, so only completed years are counted. col_age is null when
                // either date is missing or the birth date is later.
                builder.Append(DBVersionUpClass.SQL_100202_100300);
            }
            // Reached by versions up to 100300. The next script's view definition still selects
            // col_category_name_en, so it depends on the fourth step having run.
            if (ver < 100400)
            {
                // Fifth step: adds a nullable col_parts_name_text column to both
                // tbl_pictures_information and tbl_search_histories, and adds it to
                // v_pictures_information. The trash view and the patient views keep the
                // definitions the earlier steps gave them.
                builder.Append(DBVersionUpClass.SQL_100300_100400);
            }
            // Reached by versions up to 100400, which covers every version handled above. Any
            // database that runs at least one step also runs this one and ends with v_version
            // reporting 100401.
            if (ver < 100401)
            {
                // Sixth step: creates tbl_picture_markings. Its rows reference
                // tbl_pictures_information and tbl_users by id and hold a JSON text column. Both
                // timestamps default to CURRENT_TIMESTAMP and the last-modified user defaults to
                // 1. The CREATE TABLE has no IF NOT EXISTS, so it fails on a database that already
                // has the table. Apart from that table, only the final v_version line changes the
                // schema.
                builder.Append(DBVersionUpClass.SQL_100400_100401);
            }

            // バージョンアップ済みの場合、処理を抜ける
            if (builder.Length == 0)
            {
                // An empty builder means the version is 100401 or above, so no writer is created
                // and no SQL is sent.
                return true;
            }

            // DDLを実行
            SimpleDBAccess.SimpleDBWriter writer = new SimpleDBAccess.SimpleDBWriter();
            // One command carries the whole concatenated script, so all pending steps go to the
            // writer together rather than as one command per step.
            SimpleDBAccess.SimpleDBWriter.Command command = writer.NewCommand();
            // The script is sent under the CommandExecuteNonQueryForDrm kind. It holds many
            // semicolon-separated statements (ALTER TABLE, UPDATE, INSERT, DROP VIEW, CREATE VIEW,
            // CREATE TABLE), and no result set is read back here.
            command.kind = SimpleDBAccess.SimpleDBWriter.CommandKind.CommandExecuteNonQueryForDrm;
            // The SQL text travels in the command's tablename field; no other field of the command
            // is set in this method.
            command.tablename = builder.ToString();
            // This is the only command this method adds before calling DoWrite.
            writer.CommandList.Add(command);
            // The boolean from DoWrite is passed straight to the caller; this method does not
            // re-read v_version afterward to confirm the new version.
            return (writer.DoWrite());
        }
        
        /// <summary>
        /// DBバージョン取得
        /// </summary>
        /// <returns></returns>
        private int GetDBVersion()
        {
            // バージョンテーブル(v_version)の存在判定
            Models.LinqDBAccess linq = new Models.LinqDBAccess();
            // The delegate receives the LinqDBAccess data context when DoAccess is called. Its
            // return value is what DoAccess hands back, which is cast to int? below.
            linq.cbfunc = delegate(Models.LinqDBAccess.CustomDataContext ctx) {
                // Counts sqlite_master rows that are views named v_version. Object names are
                // unique within an SQLite schema, so the count is 0 or 1. Checking first means the
                // version view is only queried when it exists, which is not the case for databases
                // older than the first migration.
                return (from t in ctx.GetTable<SqliteMaster>()
                        where t.Type == "view" &&
                              t.Name == "v_version"
                        select t).Count();
            };
            // A null result here flows to the return as -1 and makes DoVersionUp stop with false.
            int? iResult = (int?)linq.DoAccess();
            // When the view is missing, iResult still holds the count 0 and is returned unchanged.
            // Such a database is treated as version 0 and receives all six scripts in DoVersionUp.
            if (iResult.HasValue && iResult.Value == 1)
            {
                // バージョンの取得
                linq.cbfunc = delegate(Models.LinqDBAccess.CustomDataContext ctx) {
                    // Single requires exactly one row. Each script defines v_version as a select
                    // of one constant, so a view created by these scripts yields exactly one row.
                    var linqResult = (from t in ctx.GetTable<VVersion>()
                                      select t).Single();
                    // DbVersion maps the INT column col_version, for example 100300 after the
                    // fourth step has run.
                    return linqResult.DbVersion;
                };
                // The same LinqDBAccess instance is reused with its callback replaced. iResult is
                // overwritten with the version, or with null if this access yields no value.
                iResult = (int?)linq.DoAccess();
            }

            // DBのバージョンを返却
            return iResult.HasValue ? iResult.Value : -1;
        }

        #endregion


        #region DataClasses
        /// <summary>
        /// データベース、テーブル、ビュー存在判定用クラス
        /// </summary>
        [Table(Name = "sqlite_master")]
        private class SqliteMaster
        {
            /// <summary>
            /// データベースオブジェクトの種類(table or view)
            /// </summary>
            [Column(Name = "type", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
            public string Type { get; set; }
            /// <summary>
            /// データベースオブジェクトの名前
            /// </summary>
            [Column(Name = "name", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
            public string Name { get; set; }
        }
        /// <summary>
        /// DBバージョン取得クラス
        /// </summary>
        [Table(Name = "v_version")]
        private class VVersion
        {
            /// <summary>
            /// DBバージョン
            /// </summary>
            [Column(Name = "col_version", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
            public int DbVersion { get; set; }
        }
        #endregion
    }
    
}
