-- Stand-in for the SQL Server built-ins that the BL files' T-SQL uses, on PostgreSQL: ISNULL(a, b), GETDATE(), text + text.
CREATE FUNCTION ISNULL(anyelement, anyelement) RETURNS anyelement LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2)';

CREATE FUNCTION GETDATE() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT LOCALTIMESTAMP';

CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
