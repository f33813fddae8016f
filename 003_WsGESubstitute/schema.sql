-- The tables Service_Substitute reads: increment holds the last used number of each table, and
-- its SOURCE row the id of this database; adm_unit_2 names the administrative units.
CREATE TABLE increment (
    table_name VARCHAR(64) NOT NULL PRIMARY KEY,
    last_used INT NOT NULL
);

CREATE TABLE adm_unit_2 (
    unit_code VARCHAR(16) NOT NULL PRIMARY KEY,
    unit_name VARCHAR(255) NOT NULL
);

INSERT INTO increment (table_name, last_used) VALUES ('SOURCE', 101), ('adm_unit_2', 0);
INSERT INTO adm_unit_2 (unit_code, unit_name) VALUES ('101', 'Demo kommune');
