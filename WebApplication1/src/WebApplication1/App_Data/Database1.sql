CREATE TABLE Activity (id uuid PRIMARY KEY, Name varchar(100), Description varchar(1000), parentActivity uuid NOT NULL);
CREATE TABLE WorkItem (id uuid PRIMARY KEY, Start timestamp NOT NULL, Stop timestamp NOT NULL, Progress real, parentActivity uuid NOT NULL);
